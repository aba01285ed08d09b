/*
 * Delegate types for the activation, error, film-position and fix events that the service
 * interfaces raise.
 */
namespace LANROTEC.Thick.Base.IService
{
    public delegate void ActiveEventHandler(object sender);

    public delegate void ErrorArisenEventHander(object sender, ErrorArisenEventArgs e);

    public delegate void FilmPosAt01EventHandler(object s, FilmPosAt01EventArgs e);

    public delegate void FixEventHandler(object sender, FixEventArgs e);
}
