namespace Telvinia.TE.Components.Search
{
    /// <summary>
    /// Method that can handle the SearchState-event
    /// </summary>
    public delegate void SearchStateEventHandler(object sender, SearchEventArgs args);
}
