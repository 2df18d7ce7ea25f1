/*
 * Queue state parsed from API Data; the window displays only currentNumber.
 */
namespace CodeLanrariaClient
{
    public class EliminaCodaModel
    {
        public int currentNumber { get; set; }
        public string versionEliminaCode { get; set; }
        public int numberOfImages { get; set; }
    }
}
