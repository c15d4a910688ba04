/*
 * Declares a parameterless callback raised once a window has finished loading.
 */
namespace OCM_Manager.Subforms
{
    public delegate void WindowCompletelyLoaded();
}
