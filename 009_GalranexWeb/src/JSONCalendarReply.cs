/*
 * Carries calendar page data as JSON. The default month text, month number and year are fixed
 * values, so the caller must set them to show anything else.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web;

namespace Galranex.Web
{
    [DataContract]
    public class JSONCalendarReply : JSONReply
    {
        [DataMember(Name = "calendarurl")]
        public string CalendarUrl { get; set; } = "";

        [DataMember(Name = "currentmonth")]
        public string CurrentMonth { get; set; } = "April 2021";

        [DataMember(Name = "curmonth")]
        public int CurMonth { get; set; } = 4;

        [DataMember(Name = "curyear")]
        public int CurYear { get; set; } = 2021;
    }
}
