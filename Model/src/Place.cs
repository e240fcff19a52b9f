/*
 * Models a place with its location and accessibility flags, and wraps the place-related server
 * calls: counting places by accessibility, listing a place's comments and adding one. The has_ and
 * need_ fields are ints that CountHas and CountNeed add up. The instance calls build their paths
 * from Id, so they need a place that already has one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EVLENO.Data;
using EVLENO.Rest;

namespace Model
{
    public class Place : Collection<Place>
    {
        public Place()
        {
        }

		/// <summary>
		/// Static coordinate pair shared across the whole process, separate from each instance's
		/// latitude and longitude.
		/// </summary>
		public static double Latitude = 25.783413;
        public static double Longitude = -80.190084;

        public enum Mode
        {
            GetDistance,
            GetDistanceMeasure,
            All
        }

        public int user_id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int accessible { get; set; }
        public int has_ramp { get; set; }
        public int has_parking { get; set; }
        public int has_elevator { get; set; }
        public int has_toilet { get; set; }
        public int has_door { get; set; }
        public int need_ramp { get; set; }
        public int need_parking { get; set; }
        public int need_elevator { get; set; }
        public int need_toilet { get; set; }
        public int need_door { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }

        public class Query : EVLENO.Rest.Query
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
            public string q { get; set; }
        }

        /// <summary>
        /// Adds the five need_ fields; if each is 0 or 1 the result lies between 0 and 5, e.g. only
        /// ramp and door needed gives 2.
        /// </summary>
        public int CountNeed()
        {
            return need_door + need_elevator + need_parking + need_ramp + need_toilet;
        }

        public int CountHas()
        {
            return has_door + has_elevator + has_parking + has_ramp + has_toilet;
        }

        /// <summary>
        /// The accessible value becomes a path segment, so 1 requests /places/1/count; the optional
        /// query is passed along unchanged.
        /// </summary>
        public static async Task<int> CountAccessible(int accessible, Query query = null)
        {
            return await CallGet<int>(string.Format("/places/{0}/count", accessible), query);
        }

        public async Task<List<Comment>> Comments()
        {
            return await CallGet<List<Comment>>(string.Format("/places/{0}/comments", Id), null);
        }

        /// <summary>
        /// The path comes from this place's Id, not from the comment's own place_id; the comment's
        /// properties form the body.
        /// </summary>
        public async Task<Comment> AddComment(Comment comment)
        {
            return await CallPost<Comment>(string.Format("/places/{0}/comments", Id), null, comment.GetProperties());
        }
    }
}
