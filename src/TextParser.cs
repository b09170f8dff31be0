/// <summary>
/// Index-based string scanning helpers. Next tests whether a needle, or the first of several,
/// starts at index, and Until returns the first match index at or after start, or str.Length when
/// nothing matches. SkipWhite steps past whitespace, and ParseString, called at an opening quote,
/// returns the index of the next quote with no escape handling. ParseBrackets counts all three
/// bracket kinds as one shared depth, skips quoted strings and returns the index where the depth
/// falls back to zero. For example, ParseBrackets("f(a[1])", 0) returns 6. An unmatched opener
/// returns path.Length.
/// </summary>
public static class TextParser{
    public static bool Next(string str, int index, string needle) {
        if (str.Length - index < needle.Length)
            return false;
        for (int i = 0; i < needle.Length; i++)
            if (needle[i] != str[index+i])
                return false;
        return true;
    }
    public static string Next(string str, int index, string[] needles) {
        for (int i = 0; i < needles.Length; i++)
            if (Next(str, index, needles[i]))
                return needles[i];
        return null;
    }
    public static int Until(string str, int start, string needle) {
        for (int i = start; i <= str.Length-needle.Length; i++)
            if (Next(str, i, needle))
                return i;
        return str.Length;
    }
    public static int Until(string str, int start, string[] needles) {
        for (int i = start; i <= str.Length; i++)
            for (int j = 0; j < needles.Length; j++)
                if (Next(str, i, needles[j]))
                    return i;
        return str.Length;
    }
    public static int SkipWhite(string path, int s) {
        for (; s < path.Length; s++)
            if (!char.IsWhiteSpace(path[s]))
                break;
        return s;
    }
    public static int ParseBrackets(string path, int s) {
        int depth = 0;
        for (; s < path.Length; s++)
            switch (path[s]) {
            case '(':
            case '{':
            case '[':
                depth++;
                break;
            case ')':
            case '}':
            case ']':
                if (--depth == 0)
                    return s;
                break;
            case '"':
                s = ParseString(path, s);
                break;
            }
        return s;
    }
    public static int ParseString(string path, int s) {
        s++;
        for (; s < path.Length; s++)
            if (path[s] == '"')
                break;
        return s;
    }
}
