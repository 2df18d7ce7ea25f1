/*
 * API reply envelope: an error Message, empty by default, plus an untyped Data payload.
 */
namespace CodeLanrariaClient
{
    public class ReturnObject
    {
        public ReturnObject()
        {
           Message=string.Empty;
        }
        public string Message { get; set; }

        public object Data { get; set; }
    }

}
