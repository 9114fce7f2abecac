using UnityEngine;

namespace TMPro
{
    [System.Serializable]
    // Custom Phone Number Validation
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {

        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");

            // Builds "(XXX) XXX-XXXX" as digits are typed. For example, "(555" plus 1 gives "(555)
            // 1", and a full entry is "(555) 123-4567".
            if (ch >= '0' && ch <= '9') //checks if the character is an integer
            {
                int length = text.Length;

                // Every case up to the current length runs. Only the case equal to the length
                // appends, and pos ends with the value set by that last case.
                for (int i = 0; i < (length + 1); i++)
                {
                    switch (i)
                    {
                        case 0: //at the first position checks if its the last character, adding "(" if it is, then inserts the given character
                            // An empty field gets "(" plus the digit, and the caret moves to 2.
                            if (i == length) { text = "(" + ch; }
                            pos = 2;
                            break;
                        case 1: //at the second position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 2;
                            break;
                        case 2: //at the third position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 3;
                            break;
                        case 3: //at the fourth position checks if its the last character, adding ") " if it is, then inserts the given character
                            if (i == length) { text = text + ch + ") "; }
                            pos = 6;
                            break;
                        case 4: //at the fifth position checks if its the last character, adding ") " if it is, then inserts the given character
                            // Covers a four-character text such as "(555" whose ") " was deleted,
                            // so the separator is restored before the digit.
                            if (i == length) { text = text + ") " + ch; }
                            pos = 7;
                            break;
                        case 5: //at the sixth position checks if its the last character, adding " " if it is, then inserts the given character
                            if (i == length) { text = text + " " + ch; }
                            pos = 7;
                            break;
                        case 6: //at the seventh position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 7;
                            break;
                        case 7: //at the eighth position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 8;
                            break;
                        case 8: //at the ninth position checks if its the last character, adding "-" if it is, then inserts the given character
                            if (i == length) { text = text + ch + "-"; }
                            pos = 10;
                            break;
                        case 9: //at the tenth position checks if its the last character, adding "-" if it is, then inserts the given character
                            if (i == length) { text = text + "-" + ch; }
                            pos = 11;
                            break;
                        case 10: //at the eleventh position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 11;
                            break;
                        case 11:    //at the twelfth position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 12;
                            break;
                        case 12: //at the thirteenth position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            pos = 13;
                            break;
                        case 13: //at the fourteenth position checks if its the last character, then inserts the given character
                            if (i == length) { text = text + ch; }
                            // From 14 characters on no case matches, so the text is left
                            // unchanged, pos stays 14 and the digit is still returned.
                            pos = 14;
                            break;
                    }
                }
                return ch;
            }

            return (char)0;
        }
    }
}
