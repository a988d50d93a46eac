/*
 * Puts ArchRoom objects in natural order by roomName, using the same run-by-run scheme as
 * AlphaNumComparer: names are split into digit and non-digit runs, digit pairs compare by integer
 * value and other pairs by string CompareTo. Arguments that are not ArchRoom compare as equal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AlphaNumComparerRoom : IComparer
{
    public int Compare (object x, object y)
    {
        ArchRoom xStr = x as ArchRoom;
        // A non-ArchRoom argument ends the comparison at once with 0.
        if (xStr == null)
        {
            return 0;
        }

        ArchRoom yStr = y as ArchRoom;
        if (yStr == null)
        {
            return 0;
        }

        // roomName must be non-null on both rooms; reading Length from a null name would throw.
        int len1 = xStr.roomName.Length;
        int len2 = yStr.roomName.Length;          
        int index1 = 0;
        int index2 = 0;
        
        // The loop advances both names one run at a time and exits when either name is used up.
        while (index1 < len1 && index2 < len2)
        {                      
            char ch1 = xStr.roomName[index1];
            char ch2 = yStr.roomName[index2];

            // Collect the next run of digit or non-digit chars
            char[] space1 = new char[len1];
            int loc1 = 0;            
            char[] space2 = new char[len2];
            int loc2 = 0;

            // The run grows until the digit-or-not kind of the next char differs from the run's
            // first char or the name ends.
            do
            {
                space1[loc1++] = ch1;
                index1++;

                if (index1 < len1) 
                {
                    ch1 = xStr.roomName[index1];
                } 
                else 
                {
                    break;
                }
            }
            while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

            do
            {
                space2[loc2++] = ch2;
                index2++;

                if (index2 < len2) 
                {
                    ch2 = yStr.roomName[index2];
                }
                else 
                {
                    break;
                }
            }
            while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

            // If we have collected numbers, compare them numerically.
            // Otherwise, if we have strings, compare them alphabetically
            string str1 = new string(space1);
            string str2 = new string(space2);
            
            int result;

            // For "Room9" and "Room12" the text runs tie, then 9 is compared with 12, so "Room9"
            // sorts before "Room12".
            if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
            {
                // A digit run too long for an int makes int.Parse throw.
                int thisNumericChunk = int.Parse(str1);
                int thatNumericChunk = int.Parse(str2);
                result = thisNumericChunk.CompareTo(thatNumericChunk);
            }
            else
            {
                result = str1.CompareTo(str2);
            }

            if (result != 0)
            {
                return result;
            }
        }
        // All runs tied, so the name length decides, with the shorter name first.
        return len1 - len2;
    }
}
