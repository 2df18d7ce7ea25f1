/*
 * Request body carrying the configured token for the bearer-token authentication call.
 */
namespace CodeLanrariaClient
{
    public class UserToken
    {
        public string token { get; set; }
    }

}
