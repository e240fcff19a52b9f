/*
 * Plain data holder for a country's name and code, with no behaviour of its own.
 */
namespace Model
{
	public class Country
    {
        public Country()
        { }

        public string name { get; set; }
        public string code { get; set; }
    }
}
