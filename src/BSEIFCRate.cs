namespace LTP
{
    /// <summary>
     /// Class To Process BSEIFC Data
     /// </summary>
    public class BSEIFCRate
    {
    }
}
