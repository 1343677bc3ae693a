// Stand-in for I2.Loc.TermData (I2 Localization): one term and its translations, one per language of its source.
using System;

namespace I2.Loc
{
    [Serializable]
    public class TermData
    {
        public string Term;

        public string[] Languages = new string[0];
    }
}
