/*
 * Builds the JSON body of a log list request by plain string concatenation, inserting Day and
 * Domains as given.
 */
namespace QLogFetch.Models
{
    public class FusionLogsRequest
    {
        public string Day { get; set; }
        public string Domains { get; set; }

        public string ToJsonStr()
        {
            return "{ \"day\":\"" + Day + "\", \"domains\":\"" + Domains + "\" }";
        }
    }
}
