namespace HA
{
    /// <summary>Two values kept together (a, b).</summary>
    public class Tuple<T1, T2>
    {
        public T1 a;
        public T2 b;

        public Tuple(T1 a, T2 b)
        {
            this.a = a;
            this.b = b;
        }
    }

    /// <summary>Three values kept together (a, b, c).</summary>
    public class Tuple<T1, T2, T3>
    {
        public T1 a;
        public T2 b;
        public T3 c;

        public Tuple(T1 a, T2 b, T3 c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }
}
