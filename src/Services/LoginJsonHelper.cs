/*
 * Builds the JSON body for a login request from the user name, password and organisation postfix,
 * adding the agent type read from the application's settings.
 */
using Newtonsoft.Json;

namespace ConConnect.Services
{
    public class LoginJsonHelper
    {
        public static string Create(string user, string password, string organisationPostfix)
        {
            var request = new LoginRequest()
            {
                username = user,
                password = password,
                organisationPostfix = organisationPostfix,
                agentType = Properties.Settings.Default.AgentType,
            };
            return JsonConvert.SerializeObject(request);
        }
    }
}
