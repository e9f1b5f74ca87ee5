namespace PelteMex.AppManager
{
    /// <summary>
    /// The array tools' spacing between the copies they spray, shared by every array tool and kept
    /// in the design settings.
    /// </summary>
    public class UiArrayOp
    {
        public static int SpraySpacingX { get; set; }

        public static int SpraySpacingY { get; set; }
    }
}
