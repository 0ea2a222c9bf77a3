/*
 * Holds one city's ID, name, state and Lada, plus a single pipe-joined string of the three text
 * fields that the city picker searches.
 */
namespace BriroVex.Models
{
    public class City
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        public string Lada { get; set; }
        public string AllFieldsText => State + "|" + Name + "|" + Lada;
    }
}
