/*
 * Checks the game's BigInteger, a mantissa-and-exponent number: arithmetic and comparison mixed
 * with ints, floats and longs, Pow, RoundToInt and Max, the shortened display strings, and values
 * past the range of double.
 */
using RalraLia;
using Xunit;

namespace IdleKnife.Tests
{
    public class BigIntegerTests
    {
        [Fact]
        public void ArithmeticAcrossExponents()
        {
            BigInteger a = new BigInteger(1, 5);
            Assert.True(a + 50 == 100050);
            Assert.True(a - 100000 == 0);
            Assert.True(3 - a < 0 && -a < 0);
            Assert.True(a * 0.5f == 50000 && 0.5f * a >= 50000);
            // Dividing by zero gives zero rather than throwing.
            Assert.True(a / 4 == 25000 && a / 0 == 0);
            // Adding 1 to 1e30 is lost below the mantissa's precision.
            Assert.True(new BigInteger(1, 30) + 1 == new BigInteger(1, 30));
            Assert.Equal(0.25f, (a / 400000).ToFloat());
            BigInteger alias = a;
            // The alias still reads 100000 afterwards, so the compound operator binds a to a new
            // value and leaves the shared object as it was.
            a *= 2;
            Assert.True(alias == 100000 && a == 200000 && a.Equals((BigInteger)200000L));
            Assert.Equal(a.GetHashCode(), new BigInteger(2, 5).GetHashCode());
            BigInteger none = null;
            Assert.True(none == null && a != null && !(a == none));
        }

        [Fact]
        public void PowRoundToIntMax()
        {
            Assert.True(BigInteger.Pow(2, 10) == 1024);
            Assert.True(BigInteger.Pow(2, 3f * 2f) == 64);
            Assert.True(BigInteger.RoundToInt(BigInteger.Pow((BigInteger)1.45f, 29)) == 47827);
            // 2.5 rounds up to 3, not to the even 2.
            Assert.True(BigInteger.RoundToInt(2.5) == 3 && BigInteger.RoundToInt(-0.4f) == 0);
            Assert.True(BigInteger.RoundToInt(new BigInteger(1.5, 20)) == new BigInteger(1.5, 20));
            Assert.True(BigInteger.Max(1, 0.5f) == 1 && BigInteger.Max(-3, new BigInteger(1, 9)) == 1000000000);
        }

        /// <summary>
        /// Digits past the shown places are cut, not rounded: 2.349M gives 2.34M. After K, M and B
        /// come letter pairs every three exponents, aa at 15, so az is 90 and 93 gives ba. The
        /// 676th pair, zz, is 2040, so 2043 gives aaa.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "0", "0")]
        [InlineData(999.9, 0, "999", "999")]
        [InlineData(1, 4, "10K", "10K")]
        [InlineData(2.349, 6, "2.34M", "2.3M")]
        [InlineData(9.99999, 11, "999.99B", "999.9B")]
        [InlineData(1, 15, "1aa", "1aa")]
        [InlineData(4.56, 19, "45.6ab", "45.6ab")]
        [InlineData(1, 93, "1ba", "1ba")]
        [InlineData(1, 2043, "1aaa", "1aaa")]
        [InlineData(-1.5, 3, "-1.5K", "-1.5K")]
        public void DisplayString(double mantissa, int exponent, string full, string oneDecimal)
        {
            BigInteger value = new BigInteger(mantissa, exponent);
            Assert.Equal(full, value.ToDisplayString());
            Assert.Equal(oneDecimal, value.ToDisplayString(true));
        }

        [Fact]
        public void DisplayIgnoresFloatNoise()
        {
            Assert.Equal("700", ((BigInteger)0.7f * 1000).ToDisplayString());
            Assert.Equal("6.25K", (10 * BigInteger.Pow(25, 2)).ToDisplayString());
            // This sits a float-noise step below 1e6 and shows as 1M, not 999.99K.
            Assert.Equal("1M", new BigInteger(9.9999999999999, 5).ToDisplayString());
        }

        [Fact]
        public void BeyondDoubleRange()
        {
            BigInteger huge = BigInteger.Pow(10, 400);
            Assert.True(huge > new BigInteger(9.9, 399) && huge * 2 > huge && -huge < 0);
            Assert.True(huge / huge == 1 && huge - huge == 0);
            // 10^400 shows as 10 with exponent 399: (399 - 15) / 3 = 128 = 4 * 26 + 24, giving the
            // letters e and y.
            Assert.Equal("10ey", huge.ToDisplayString());
            Assert.Equal(float.PositiveInfinity, huge.ToFloat());
        }
    }
}
