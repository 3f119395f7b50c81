namespace EVVIVAN.util
{
    /// <summary>
    /// 入力チェック
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// 区間チェック
        /// </summary>
        /// <typeparam name="T">IComparableを実装した型名</typeparam>
        /// <param name="value">チェック値</param>
        /// <param name="min">変数最小値</param>
        /// <param name="max">変数最大値</param>
        /// <param name="_default">値未設定時の既定値</param>
        /// <returns>最小値～最大値の範囲にある場合はそのままの値。超えている場合、既定値</returns>
        public static T Area<T>(T value, T min, T max, T _default) where T : IComparable<T>
        {
            // Bounds are inclusive: a value equal to min or max is kept, e.g. Area(5, 1, 5, 0)
            // returns 5 and Area(6, 1, 5, 0) returns 0.
            T retval = value;

            // A null min or max throws NullReferenceException on CompareTo, and the catch then
            // returns the default instead of failing.
            try
            {
                // 最小値(min)が変数値(value)を超える
                if (min.CompareTo(value) > 0) { retval = _default; }

                // 変数値(value)が最大値(max)を超える
                if (max.CompareTo(value) < 0) { retval = _default; }

            } catch { retval = _default; }

            return retval;
        }

        /// <summary>
        /// 最小最大チェック
        /// </summary>
        /// <typeparam name="T">IComparableを実装した型名</typeparam>
        /// <param name="value">チェック値</param>
        /// <param name="min">変数最小値</param>
        /// <param name="max">変数最大値</param>
        /// <returns>最小値～最大値の範囲を超えている場合、最小値もしくは最大値の値が格納。</returns>
        public static T MinMax<T>(T value, T min, T max) where T : IComparable<T>
        {
            // Out-of-range values are clamped, not replaced: MinMax(12, 0, 10) returns 10 and
            // MinMax(-3, 0, 10) returns 0.
            T retval = value;

            // Any exception during comparison, such as a null bound, yields min.
            try
            {
                // 最小値(min)が変数値(value)を超える
                if (min.CompareTo(value) > 0) { retval = min; }

                // 変数値(value)が最大値(max)を超える
                if (max.CompareTo(value) < 0) { retval = max; }

            }
            catch { retval = min; }

            return retval;
        }

        /// <summary>
        /// 含有チェック
        /// </summary>
        /// <typeparam name="T">IEquatableを実装した型名</typeparam>
        /// <param name="value">チェック値</param>
        /// <param name="values">チェック対象</param>
        /// <param name="_default">デフォルト値</param>
        /// <returns>含有チェックに満たない場合はデフォルト値</returns>
        public static T Contains<T>(T value, T[] values, T _default) where T : IEquatable<T>
        {
            T retval = value;

            try
            {
                // A null array throws inside Contains and falls back to the default, as does a
                // value absent from a non-empty array.
                if (!values.Contains(value)) { retval = _default; }
            }
            catch { retval = _default; }

            return retval;
        }
    }
}
