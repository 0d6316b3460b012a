// Stand-in for the CYVIVEX host (CYVIVEX.Kernel, .Data, .Injection, .Workflow, .WorkflowBase), which
// no registry serves. It holds only the members that the plug-in, the example and the tests call:
// a small in-memory host that keeps languages and saved meta class instances, and logs to Console.Error.
using System;
using System.Activities;
using System.Collections.Generic;
using System.Reflection;

namespace CYVIVEX.Kernel
{
    public static class CYVIVEXKernel
    {
        public static void LogException(int code, object sender, Exception exception)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", code, sender?.GetType().Name, exception.Message);
        }

        public static void LogWarning(MethodBase method, int code, object sender, string message)
        {
            Console.Error.WriteLine("[{0}] {1}.{2}: {3}", code, sender?.GetType().Name, method?.Name, message);
        }
    }

    public enum SystemObjects
    {
        Module
    }

    public class LanguageManager
    {
        private readonly List<string> languages;

        internal LanguageManager(string[] languages)
        {
            this.languages = new List<string>(languages);
        }

        public bool TryGetLanguageIndex(string language, out int index)
        {
            index = languages.IndexOf(language);
            return index >= 0;
        }
    }

    public class CYVIVEXEnvironment
    {
        private readonly Dictionary<SystemObjects, MetaClass> systemMetaClasses = new Dictionary<SystemObjects, MetaClass>();

        public CYVIVEXEnvironment(params string[] languages)
        {
            LanguageManager = new LanguageManager(languages);
        }

        public LanguageManager LanguageManager { get; private set; }

        public MetaClass GetSystemMetaClass(SystemObjects systemObject)
        {
            MetaClass metaClass;
            if (!systemMetaClasses.TryGetValue(systemObject, out metaClass))
            {
                systemMetaClasses[systemObject] = metaClass = new MetaClass();
            }
            return metaClass;
        }
    }

    public class MetaClass
    {
        private readonly Dictionary<Guid, BaseClass> instances = new Dictionary<Guid, BaseClass>();

        /// <summary>
        /// The instances saved in this meta class.
        /// </summary>
        public IEnumerable<BaseClass> Instances { get { return instances.Values; } }

        public BaseClass GetOrCreateInstance(Guid id)
        {
            BaseClass instance;
            return instances.TryGetValue(id, out instance) ? instance : new BaseClass(this, id);
        }

        internal void Store(BaseClass instance)
        {
            instances[instance.ID] = instance;
        }
    }

    public class BaseClass
    {
        private readonly MetaClass metaClass;
        private readonly Dictionary<int, string> descriptions = new Dictionary<int, string>();

        internal BaseClass(MetaClass metaClass, Guid id)
        {
            this.metaClass = metaClass;
            ID = id;
        }

        internal Guid ID { get; private set; }

        public string Name { get; set; }

        public string Namespace { get; set; }

        public void SetInternationalDescription(int languageIndex, string description)
        {
            descriptions[languageIndex] = description;
        }

        public string GetInternationalDescription(int languageIndex)
        {
            string description;
            return descriptions.TryGetValue(languageIndex, out description) ? description : null;
        }

        public void Save()
        {
            metaClass.Store(this);
        }
    }

    public class CYVIVEXClassList<T> : List<T>
    {
    }

    public class MetaProperty
    {
    }

    public class SelectiveList
    {
    }
}

namespace CYVIVEX.Data
{
    using CYVIVEX.Kernel;

    public interface ISystemDefinitions
    {
        Version Version { get; }
        CYVIVEXClassList<MetaClass> DefineSystemClassifications(CYVIVEXEnvironment environment);
        CYVIVEXClassList<MetaClass> DefineSystemMetaClasses(CYVIVEXEnvironment environment);
        CYVIVEXClassList<MetaProperty> DefineSystemMetaProperties(CYVIVEXEnvironment environment);
        CYVIVEXClassList<SelectiveList> DefineSystemSelectiveLists(CYVIVEXEnvironment environment);
        void UpdateSystemContent(CYVIVEXEnvironment environment);
    }

    public abstract class SystemDefinitionsBase : ISystemDefinitions
    {
        public abstract Version Version { get; }
        public abstract CYVIVEXClassList<MetaClass> DefineSystemClassifications(CYVIVEXEnvironment environment);
        public abstract CYVIVEXClassList<MetaClass> DefineSystemMetaClasses(CYVIVEXEnvironment environment);
        public abstract CYVIVEXClassList<MetaProperty> DefineSystemMetaProperties(CYVIVEXEnvironment environment);
        public abstract CYVIVEXClassList<SelectiveList> DefineSystemSelectiveLists(CYVIVEXEnvironment environment);
        public abstract void UpdateSystemContent(CYVIVEXEnvironment environment);
    }

    public interface ISystemDefinitionProvider
    {
        Guid ModuleID { get; }
        ISystemDefinitions[] SystemDefinitions { get; }
    }

    public abstract class SystemDefinitionProviderBase : ISystemDefinitionProvider
    {
        protected SystemDefinitionProviderBase(ISystemDefinitions[] systemDefinitions)
        {
            SystemDefinitions = systemDefinitions;
        }

        public abstract Guid ModuleID { get; }

        public ISystemDefinitions[] SystemDefinitions { get; private set; }
    }
}

namespace CYVIVEX.Injection
{
    using CYVIVEX.Kernel;

    /// <summary>
    /// The MEF contract under which the host finds every part of a plug-in.
    /// </summary>
    public interface ICyvivexPlugin
    {
    }

    public interface ICyvivexModule : ICyvivexPlugin
    {
        CYVIVEX.Data.ISystemDefinitionProvider SystemDefinitionsProvider { get; }
        void Initialize(CYVIVEXEnvironment environment);
        bool Initialized();
        void Terminate();
    }
}

namespace CYVIVEX.Workflow
{
    public interface IUBIKNestableActivity
    {
    }
}

namespace CYVIVEX.WorkflowBase
{
    using CYVIVEX.Workflow;

    public interface IUBIKActivity : CYVIVEX.Injection.ICyvivexPlugin
    {
    }

    public abstract class CYVIVEXNativeActivity<T> : NativeActivity<T>, IUBIKNestableActivity
    {
    }
}

namespace CYVIVEX.WorkflowBase.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category)
        {
        }
    }
}

namespace CYVIVEX.WorkflowBase.Activities.Interface
{
    /// <summary>
    /// Base of the execution properties that a scope hands to the activities nested in it.
    /// </summary>
    public abstract class NestedExecutionProperty<T>
    {
    }
}
