/*
 * Labels for single message box buttons, numbered implicitly from 0.
 */
namespace com.brilavan.diggersmap
{
    public enum MessageBoxButtonText
    {
        Ok,
        Cancel,
        Yes,
        No,
    }
}
