/*
 * Record type on top of Collection<Log> whose only own field is the log text.
 */
using EVLENO;
using EVLENO.Data;
using EVLENO.Rest;

namespace Model
{
    public class Log : Collection<Log>
    {
        public Log()
        {
        }

        public string log { get; set; }
    }
}
