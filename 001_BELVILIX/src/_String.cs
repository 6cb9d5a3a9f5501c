using UnityEngine;

public static class _String {
	
    /// <summary>
    /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
    /// </summary>
    /// <param name="value">The string to test.</param>
    /// <returns>true if the value parameter is null or System.String.Empty, or if value consists exclusively of
    ///     white-space characters.</returns>
    public static bool IsNullOrWhiteSpace(this string value)
    {
        // Null skips the loop and returns true. The empty string also returns true.
        if (value != null)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsWhiteSpace(value[i]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Indicates whether a specified string is null, empty, or consists only of space characters.
    /// </summary>
    /// <param name="value">The string to test.</param>
    /// <returns>true if the value parameter is null or System.String.Empty, or if value consists exclusively of
    ///     space characters.</returns>
    public static bool IsNullOrEmptyOrWhiteSpace(this string value)
    {
        // Only ' ' is trimmed, so a string of tabs or newlines returns false, unlike
        // IsNullOrWhiteSpace.
        return 
			string.IsNullOrEmpty(value) || 
			System.Object.ReferenceEquals(value, null) ||
			string.IsNullOrEmpty(value.Trim(' '));
    }


    /// <summary>
    /// Removes the last word from a string
    /// </summary>
    /// <param name="value">The string to shorten.</param>
    /// <returns>the part of value before its last space, value itself if it has no space,
    ///     or System.String.Empty if value is null.</returns>
    public static string RemoveLastWord(this string value)
    {
		if(value == null)
		{
			return string.Empty;
		}
		string ret = value;
		// Only the last space counts: "a b c" gives "a b", "ab " gives "ab", and a string without
		// spaces is returned unchanged.
		int indexFind = value.LastIndexOf(" ");
		if(indexFind > -1)
		{
			ret = value.Remove(indexFind);
		}
		return ret;
    }
}
