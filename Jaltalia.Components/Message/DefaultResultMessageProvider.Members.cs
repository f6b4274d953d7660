/*
 * Each GetDialogResultFor method lists a button set's results from left to right. Select returns
 * the result at the default button's position, which is what the dialog answers when the user
 * accepts the default.
 */
namespace Jaltalia.Message;

public partial class DefaultResultMessageProvider
{
    private static JaltaliaDialogResult GetDialogResultForAbortRetryIgnore(JaltaliaMessageDefaultButton button)
        => Select(button, JaltaliaDialogResult.Abort, JaltaliaDialogResult.Retry, JaltaliaDialogResult.Ignore);

    private static JaltaliaDialogResult GetDialogResultForOkCancel(JaltaliaMessageDefaultButton button)
        => Select(button, JaltaliaDialogResult.Ok, JaltaliaDialogResult.Cancel);

    private static JaltaliaDialogResult GetDialogResultForRetryCancel(JaltaliaMessageDefaultButton button)
        => Select(button, JaltaliaDialogResult.Retry, JaltaliaDialogResult.Cancel);

    private static JaltaliaDialogResult GetDialogResultForYesNo(JaltaliaMessageDefaultButton button)
        => Select(button, JaltaliaDialogResult.Yes, JaltaliaDialogResult.No);

    private static JaltaliaDialogResult GetDialogResultForYesNoCancel(JaltaliaMessageDefaultButton button)
        => Select(button, JaltaliaDialogResult.Yes, JaltaliaDialogResult.No, JaltaliaDialogResult.Cancel);

    /// <summary>
    /// The answer of the default button, counting the buttons from the left; a default button the set
    /// does not have is an error.
    /// </summary>
    private static JaltaliaDialogResult Select(JaltaliaMessageDefaultButton button, params JaltaliaDialogResult[] results)
    {
        // Button1 to Button3 become positions 0 to 2. Any other value becomes -1 and so falls into
        // the error branch below.
        int index = button switch
        {
            JaltaliaMessageDefaultButton.Button1 => 0,
            JaltaliaMessageDefaultButton.Button2 => 1,
            JaltaliaMessageDefaultButton.Button3 => 2,
            _ => -1,
        };

        // A position beyond the set also throws. For OK/Cancel, Button3 gives index 2 against a
        // length of 2, so the switch-default error is raised instead of an index-out-of-range
        // exception.
        return index >= 0 && index < results.Length ? results[index] : throw BasicExceptionBuilder.SwitchClauseDefaultError(button);
    }
}
