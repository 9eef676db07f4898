/*
 * Internal enum of wizard button actions, where None is the zero default.
 */
namespace LormeVexServer.Install.UI
{
    enum ButtonAction
    {
        None,
        Back,
        Next,
        Finish,
        Cancel
    }
}
