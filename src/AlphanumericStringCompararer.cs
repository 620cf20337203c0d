/*
 * Orders strings naturally: both strings are walked in step, cut into runs of all digits or all
 * non-digits, and compared run against run until one differs, so embedded numbers compare by
 * value.
 */
using System.Collections;
using System.Collections.Generic;

namespace AldeTro
{
	public sealed class AlphanumericStringCompararer : IComparer<string>
	{
		private AlphanumericStringCompararer() { }

		public static AlphanumericStringCompararer Instance { get; } = new AlphanumericStringCompararer();

		public int Compare(string x, string y)
		{
			// A null on either side makes the pair compare as equal.
			if (x is null)
				return 0;
			if (y is null)
				return 0;

			var xLength = x.Length;
			var yLength = y.Length;

			var indexX = 0;
			var indexY = 0;

			while (indexX < xLength && indexY < yLength)
			{
				var xChar = x[indexX];
				var yChar = y[indexY];

				var xArray = new char[xLength];
				var xArrayIndex = 0;
				var yArray = new char[yLength];
				var yArrayIndex = 0;

				do
				{
					xArray[xArrayIndex++] = xChar;
					indexX++;
					if (indexX >= xLength)
						break;
					xChar = x[indexX];
				} while (char.IsDigit(xChar) == char.IsDigit(xArray[0]));

				do
				{
					yArray[yArrayIndex++] = yChar;
					indexY++;
					if (indexY >= yLength)
						break;
					yChar = y[indexY];
				} while (char.IsDigit(yChar) == char.IsDigit(yArray[0]));

				var xString = new string(xArray);
				var yString = new string(yArray);

				int result;
				// For "file2" against "file10", the "file" runs tie, then "2" and "10" differ in
				// length after trimming, so "file2" sorts first.
				if (char.IsDigit(xArray[0]) && char.IsDigit(yArray[0]))
				{
					// Digit runs compare by length once leading zeros are dropped, then digit by digit,
					// so runs of any length are handled.
					var xNumber = new string(xArray, 0, xArrayIndex).TrimStart('0');
					var yNumber = new string(yArray, 0, yArrayIndex).TrimStart('0');
					result = xNumber.Length != yNumber.Length
						? xNumber.Length.CompareTo(yNumber.Length)
						: string.CompareOrdinal(xNumber, yNumber);
				}
				else
				{
					result = xString.CompareTo(yString);
				}

				if (result != 0)
					return result;
			}

			// When every compared run matched, the longer string sorts later; "007" against "7"
			// ties on the trimmed run "7", so the result is 3 - 1 = 2 and "007" comes after.
			return xLength - yLength;
		}
	}
}
