/*
 * The three page scaling choices passed to IAtomPrintService.PrintAsync.
 */
namespace PelteMex.Rubicon.Printing
{
    public enum PrintPageScaling
    {
        Actual,
        Fit,
        Center
    }
}
