/*
 * Maps interpreter IDs to Interpritator instances that wrap two static string-producing methods,
 * and holds two static lists of such instances. Each method takes a Kwargs and a BitArray: the
 * text method decodes the bits, and the hide method discards them.
 */
using ExtUtility;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace InterpreterExtension
{
    public static class ExtendedInterpretors
    {
        public static List<Interpritator> ValueReturnedInterpritators { get => _valueReturnedInterpritators; }
        public static List<Interpritator> MarkupReturnedInterpritators { get => _markupReturnedInterpritators; }

        /// <summary>
        /// Starts empty, while the value list starts with one text interpreter.
        /// </summary>
        private static List<Interpritator> _markupReturnedInterpritators = new List<Interpritator>();
        private static List<Interpritator> _valueReturnedInterpritators = new List<Interpritator>()
        {
            new Interpritator(TextInterpreter)
        };
        

        public static Interpritator GetExtendedInterpretator(string interpreterID)
        {
            // Matching is exact and case-sensitive, so "text" or any unknown ID falls to the
            // default and gets the text interpreter.
            switch (interpreterID)
            {
                case "TEXT":
                    return new Interpritator(TextInterpreter);
                case "HIDE":
                    return new Interpritator(HideInterpreter);
                default:
                    return new Interpritator(TextInterpreter);
                
            }
        }
        public static string TextInterpreter(Kwargs kwargs, BitArray source)
        {
            // The bits are packed into bytes and read as Windows-1251 text.
            string sourceString = Encoding.GetEncoding(1251).GetString
            (
                BitArrayUtility.GetByteArrayFromBitArray(source)
            );
            // A non-empty Value overrides the decoded source.
            return kwargs.Value != "" ? kwargs.Value : sourceString;
        }
        public static string HideInterpreter(Kwargs kwargs, BitArray source)
        {
            // Both arguments are ignored, so the source is never decoded.
            return "";
        }
    }
}
