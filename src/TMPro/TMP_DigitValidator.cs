/*
 * Accepts only the characters 0 to 9, appending each to the end of the text and advancing the
 * caret by one. Any other character returns 0, which rejects it.
 */
using UnityEngine;

namespace TMPro
{
    [System.Serializable]
    // Validator for Digits
    public class TMP_DigitValidator : TMP_InputValidator
    {

        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }
}
