/*
 * Formats a time in seconds through a format string of letter codes. ConvertToTime splits the
 * value into hours, minutes, seconds, hundredths and thousandths, then walks the format, replacing
 * each code with its number and copying other characters; MakeStr adds leading zeros.
 */
using UnityEngine;

public static class StringUtility {
    /// <summary>
    /// Adds one '0' for each of zeros, zeros/10, ... down to 10 that exceeds value: MakeStr(7, 100)
    /// gives "007", MakeStr(42, 100) gives "042", and zeros of 0 or 1 add nothing.
    /// </summary>
    static string MakeStr(int value, int zeros) {
        string res = string.Empty;
        while (zeros > 1) {
            if (value < zeros) {
                res += '0';
            }
            zeros /= 10;
        }
        return res + value;
    }

    public static string ConvertToTime(float v, string format) {
        // For v = 3725.5 this gives h 1, m 2, s 5, q 50, f 500; h is not wrapped, so 90000 gives h
        // 25.
        int f = Mathf.FloorToInt(v * 1000) % 1000;
        int s = Mathf.FloorToInt(v) % 60;
        int m = Mathf.FloorToInt(v / 60) % 60;
        int h = Mathf.FloorToInt(v / 3600);
        int q = Mathf.FloorToInt(v * 100) % 100;

        // '!' clears this for only the next character, because its continue skips the reset at
        // loop end, so that code is dropped when its value is zero.
        bool showWhenZero = true;
        int lastValue = 0;

        string str = string.Empty;
        bool escape = false;
        for (int i = 0; i < format.Length; i++) {
            char c = format[i];
            if (escape) {
                str += c;
                escape = false;
                continue;
            }
            switch (c) {
                case '\\':
                    escape = true;
                    break;
                // '?' is never printed and skips the next character when the last code's value was
                // zero: "!m?:S" gives "05" for 5 s but "2:05" for 125 s.
                case '?':
                    if (lastValue == 0) {
                        i++;
                    }
                    break;
                case '!':
                    showWhenZero = false;
                    continue;
                // Upper-case H, M and S pad to at least two digits and F to three, while
                // lower-case codes print the bare number.
                case 'h':
                    lastValue = h;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(h, 0);
                    }
                    break;
                case 'H':
                    lastValue = h;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(h, 10);
                    }
                    break;
                case 'm':
                    lastValue = m;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(m, 0);
                    }
                    break;
                case 'M':
                    lastValue = m;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(m, 10);
                    }
                    break;
                case 's':
                    lastValue = s;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(s, 0);
                    }
                    break;
                case 'S':
                    lastValue = s;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(s, 10);
                    }
                    break;
                case 'q':
                    lastValue = q;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(q, 0);
                    }
                    break;
                case 'Q':
                    lastValue = q;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(q, 100);
                    }
                    break;
                case 'f':
                    lastValue = f;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(f, 0);
                    }
                    break;
                case 'F':
                    lastValue = f;
                    if (showWhenZero || lastValue != 0) {
                        str += MakeStr(f, 100);
                    }
                    break;
                default:
                    str += c;
                    break;
            }
            showWhenZero = true;
        }
        return str;
    }
}
