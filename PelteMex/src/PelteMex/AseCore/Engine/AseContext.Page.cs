/*
 * When this context is an MPS execution context with a current page, reports that page's name;
 * otherwise pageName is left as passed in.
 */
namespace PelteMex.AseCore.Engine
{
    public partial class AseContext
    {
        partial void GetPageName(ref string pageName)
        {
            if (this is ProjectSys.MpsContext.MpsExecContext mpsContext && mpsContext.CurrentPage != null)
            {
                pageName = mpsContext.CurrentPage.Name;
            }
        }
    }
}
