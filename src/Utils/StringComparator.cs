namespace Scripts.Utils
{
    public static class StringComparator
    {
        /// <summary>
        /// Where the longest common run of letters starts in each string, the first such run on a tie;
        /// (-1, -1) when they share no letter.
        /// </summary>
        public static (int, int) GetMatchIndexes(this string first, string second)
        {
            var best = 0;
            var result = (-1, -1);
            for (var i = 0; i < first.Length; i++)
            {
                for (var j = 0; j < second.Length; j++)
                {
                    var length = 0;
                    while (i + length < first.Length && j + length < second.Length && first[i + length] == second[j + length])
                    {
                        length++;
                    }

                    if (length > best)
                    {
                        best = length;
                        result = (i, j);
                    }
                }
            }

            return result;
        }
    }
}
