/*
 * Declares an empty class holding no state or behaviour.
 */
using ConConnect.Services.AltatecCommunications.AltatecErrors;
using NLog;

namespace ConConnect.Services.AltatecCommunications
{
    class AltatecFacade
    {
        public AltatecFacade() { }
    }
}
