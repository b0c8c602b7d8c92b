/*
 * Message box outcomes, with None as 0 and the buttons numbered 1 to 4.
 */
namespace com.brilavan.diggersmap
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 3,
        No = 4,
    }
}
