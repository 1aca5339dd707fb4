// Stands in for ScottGarland.BigInteger (an arbitrary-precision integer library), handing on to System.Numerics.BigInteger.
namespace ScottGarland
{
    public struct BigInteger
    {
        readonly System.Numerics.BigInteger value;

        BigInteger(System.Numerics.BigInteger value) { this.value = value; }
        public BigInteger(long value) { this.value = value; }
        public BigInteger(string digits) { value = System.Numerics.BigInteger.Parse(digits, System.Globalization.CultureInfo.InvariantCulture); }

        public bool IsEven => value.IsEven;
        public bool IsZero => value.IsZero;

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is BigInteger other && value == other.value;
        public override int GetHashCode() => value.GetHashCode();

        public static implicit operator BigInteger(long value) => new BigInteger(value);

        public static BigInteger operator +(BigInteger a, BigInteger b) => new BigInteger(a.value + b.value);
        public static BigInteger operator -(BigInteger a, BigInteger b) => new BigInteger(a.value - b.value);
        public static BigInteger operator *(BigInteger a, BigInteger b) => new BigInteger(a.value * b.value);
        public static BigInteger operator /(BigInteger a, BigInteger b) => new BigInteger(a.value / b.value);
        public static BigInteger operator %(BigInteger a, BigInteger b) => new BigInteger(a.value % b.value);
        public static BigInteger operator ++(BigInteger a) => new BigInteger(a.value + 1);
        public static bool operator ==(BigInteger a, BigInteger b) => a.value == b.value;
        public static bool operator !=(BigInteger a, BigInteger b) => a.value != b.value;
        public static bool operator <(BigInteger a, BigInteger b) => a.value < b.value;
        public static bool operator <=(BigInteger a, BigInteger b) => a.value <= b.value;
        public static bool operator >(BigInteger a, BigInteger b) => a.value > b.value;
        public static bool operator >=(BigInteger a, BigInteger b) => a.value >= b.value;
    }
}
