using System.Collections.Generic;
using System.IO;

namespace user
{
    /// <summary>
    /// Reads an INI file with managed code.
    /// </summary>
    public class ini
    {
        #region Variaveis
        private string FilePath;
        #endregion

        public ini(string FilePath)
        {
            this.FilePath = FilePath;
        }

        #region Leitura
        /// <summary>
        /// The key=value pairs of the section, each value exactly as written after the first '='.
        /// </summary>
        public Dictionary<string, string> ReadSection(string Section)
        {
            Dictionary<string, string> Values = new Dictionary<string, string>();
            string Current = null;

            foreach (string Line in File.ReadAllLines(FilePath))
            {
                string Trimmed = Line.Trim();
                int Equal = Line.IndexOf('=');

                if (Trimmed.StartsWith("[") && Trimmed.EndsWith("]")){
                    Current = Trimmed.Substring(1, Trimmed.Length - 2);
                }else if (Current == Section && Equal >= 0){
                    Values[Line.Substring(0, Equal).Trim()] = Line.Substring(Equal + 1);
                }
            }

            return Values;
        }
        #endregion
    }
}
