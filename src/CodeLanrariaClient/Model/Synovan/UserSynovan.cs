/*
 * Carries one user's token as a plain, settable string, with no validation.
 */
namespace CodeLanrariaClient.Model.Synovan
{
    public class UserSynovan
    {
        public string Token { get; set; }
    }

}
