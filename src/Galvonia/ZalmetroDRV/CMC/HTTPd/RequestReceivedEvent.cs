/*
 * Callback signature that takes an HTTP request together with its paired response object.
 */
namespace GALVONIA.ZalmetroDRV.CMC.HTTPd
{
    delegate void RequestReceivedEvent(HttpRequest req, HttpResponse resp);
}
