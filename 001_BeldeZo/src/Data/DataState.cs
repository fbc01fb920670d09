/*
 * Tells whether the data is still unloaded or came from the web service.
 */
namespace BeldeZo.Data
{
    public enum DataState
    {
        NotRetrieved,
        RetrievedFromWebService
    }
}
