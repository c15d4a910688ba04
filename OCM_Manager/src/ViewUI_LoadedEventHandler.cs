/*
 * Declares a parameterless callback raised when the view has finished loading.
 */
namespace OCM_Manager
{
    public delegate void ViewUI_Loaded();
}
