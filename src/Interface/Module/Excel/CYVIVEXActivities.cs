/*
 * Gathers every type in the executing assembly that implements an interface assignable to
 * IUBIKActivity or IUBIKNestableActivity, and returns them sorted by simple name.
 */
using System;
using System.Reflection;
using CYVIVEX.Workflow;
using CYVIVEX.WorkflowBase;
using System.Collections.Generic;
using System.Linq;

namespace CYVIVEX.Interface.Module.Excel
{
    public static class CYVIVEXActivities
    {
        public static List<Type> ActivityList()
        {
            List<Type> activities = new List<Type>();

            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            foreach (Type type in executingAssembly.GetTypes())
            {
                // Only the type's interfaces are tested, so abstract classes and interfaces
                // deriving from either interface are included too.
                if (type.GetInterfaces().Any(x => typeof(IUBIKActivity).IsAssignableFrom(x) || typeof(IUBIKNestableActivity).IsAssignableFrom(x)))
                {
                    activities.Add(type);
                }
            }

            // String.CompareTo compares by the current culture.
            activities.Sort((t1, t2) => t1.Name.CompareTo(t2.Name));

            return activities;
        }
    }
}
