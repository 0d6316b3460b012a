using System.Activities.Presentation;

namespace CYVIVEX.Interface.Module.Excel.Designers
{
    /// <summary>
    /// Designer of the activities that name it. WPF does not run here, so it is a plain class
    /// on the stand-in ActivityDesigner.
    /// </summary>
    public class CYVIVEXExcelScopeDesigner : ActivityDesigner
    {
    }
}
