/*
 * Unit tests for helper types: a least-squares polynomial fit, a piecewise-linear lookup, clamp,
 * max and min, list serialization, version ordering and key combinations. Each test checks
 * hand-computed example values and needs no running program.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace Quidic.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LeastSquaresFitsAPolynomialAndCountsCoefficients()
        {
            // The points lie on y = x² + 1, so a fit with 3 coefficients gives 1, 0, 1 and
            // predicts 26 at x = 5. Asking for 0 coefficients still yields one.
            var fit = new NonlinearLeastSquares(3, new[] { 0.0, 1, 2, 3, 4 }, new[] { 1.0, 2, 5, 10, 17 });
            Assert.Equal(new[] { 1.0, 0, 1 }, fit.XX, new ToleranceComparer());
            Assert.Equal(26, fit.GetValue(5), 6);
            Assert.Single(new NonlinearLeastSquares(0, new[] { 1.0, 3 }, new[] { 2.0, 4 }).XX);
        }

        [Fact]
        public void LinearGraphInterpolatesInsideAndHoldsTheEnds()
        {
            // The constructor argument is what Get returns while the graph is empty. Adding key 10
            // a second time keeps the first value, 100. Key 4 between (0, 0) and (10, 100) gives
            // 40, and keys outside the range hold the end values. With int values, key 2 between
            // (0, 0) and (3, 10) gives 6.
            var graph = new dorvevia.numerical.LinearGraph<int, double>(-1);
            Assert.Equal(-1, graph.Get(3));
            graph.Add(10, 100);
            graph.Add(0, 0);
            graph.Add(10, 500);
            Assert.Equal(40, graph.Get(4), 6);
            Assert.Equal(0, graph.Get(-5));
            Assert.Equal(100, graph.Get(10));
            Assert.Equal(100, graph.Get(20));
            var integers = new dorvevia.numerical.LinearGraph<int, int>(0);
            integers.Add(0, 0);
            integers.Add(3, 10);
            Assert.Equal(6, integers.Get(2));
        }

        [Fact]
        public void ClampMaxAndMinKeepTheirBounds()
        {
            Assert.Equal(5, dorvevia.numerical.Clamp(9, 0, 5));
            Assert.Equal(0, dorvevia.numerical.Clamp(-3, 0, 5));
            Assert.Equal(3, dorvevia.numerical.Clamp(3, 0, 5));
            Assert.Equal(7, dorvevia.numerical.Max(7, 2));
            Assert.Equal(2, dorvevia.numerical.Min(7, 2));
        }

        [Fact]
        public void SerializeListRoundTripsUnderItsName()
        {
            // Lists are stored under a name, and an empty list comes back empty. A name that was
            // never stored throws SerializationException.
            var info = new SerializationInfo(typeof(object), new FormatterConverter());
            dorvevia.Serialize.SerializeList(info, new List<string> { "a", "b" }, "x");
            dorvevia.Serialize.SerializeList(info, new List<string>(), "y");
            Assert.Equal(new[] { "a", "b" }, dorvevia.Serialize.DeserializeList<string>(info, "x"));
            Assert.Empty(dorvevia.Serialize.DeserializeList<string>(info, "y"));
            Assert.Throws<SerializationException>(() => dorvevia.Serialize.DeserializeList<string>(info, "z"));
        }

        [Fact]
        public void VersionOrdersByMajorThenMinor()
        {
            // Minor numbers compare as numbers, not as text, so 0.2 is below 0.10.
            Assert.True(new Version(1, 0) > new Version(0, 99));
            Assert.True(new Version(0, 2) < new Version(0, 10));
            Assert.False(new Version(0, 2) < new Version(0, 2));
            Assert.True(new Version(0, 2) <= new Version(0, 2));
            Assert.True(new Version(0, 2) >= new Version(0, 2));
            Assert.False(new Version(0, 1) >= new Version(1, 0));
        }

        [Fact]
        public void KeyCombinationsMatchInAnyOrder()
        {
            // KeyDown and KeyUp return true only when they change the held set, and GetString
            // joins the keys with " + ". Equality ignores order but needs exactly the same keys.
            var held = new KeyCombination();
            Assert.True(held.KeyDown(Keys.A));
            Assert.True(held.KeyDown(Keys.LMenu));
            Assert.False(held.KeyDown(Keys.A));
            Assert.Equal("A + LMenu", held.GetString());
            Assert.True(held == new KeyCombination(new List<Keys> { Keys.LMenu, Keys.A }));
            Assert.True(held != new KeyCombination(new List<Keys> { Keys.LMenu, Keys.Z }));
            Assert.True(held != new KeyCombination(new List<Keys> { Keys.LMenu }));
            Assert.True(held.KeyUp(Keys.A));
            Assert.False(held.KeyUp(Keys.A));
            Assert.Equal("LMenu", held.GetString());
        }

        /// <summary>
        /// Values within 1e-6 count as equal, and the constant hash leaves every comparison to
        /// Equals.
        /// </summary>
        private class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return System.Math.Abs(x - y) < 1e-6; }
            public int GetHashCode(double obj) { return 0; }
        }
    }
}
