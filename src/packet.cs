using System;


namespace LTP
{
    /// <summary>
    /// Split packet into field=value pairs
    /// </summary>
    public class packet
    {
        /// <summary>
        /// Pipe-separated tokens; each token is expected to be of the form field=value.
        /// </summary>
        string[] pktarray;

        public packet(string str)
        {
            pktarray = str.Split('|');
        }

        /// <summary>
        ///To get Respective value of field
        /// </summary>
        /// <param name="Fieldid"></param>
        public string GetstrValue(string Fieldid)
        {
            // Linear scan; if a field is duplicated, the first match wins.
            foreach (string val in pktarray)
            {
                string[] strarr = val.Split(new char[] { '=' }, 2);
                if (strarr[0] == Fieldid)
                {
                    // A matching token with no '=' makes this index throw
                    // IndexOutOfRangeException; a later '=' stays in the value.
                    return strarr[1];
                }
            }
            // An absent field yields an empty string rather than null.
            return string.Empty;
        }

    }
}
