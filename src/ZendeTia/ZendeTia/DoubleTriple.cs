/*
 * An immutable value type holding three doubles, set once by the constructor and read through
 * First, Second and Third; a default instance holds three zeros.
 */
namespace ZendeTia
{
    internal struct DoubleTriple
    {
        private readonly double _first;

        private readonly double _second;

        private readonly double _third;

        public DoubleTriple(double first, double second, double third)
        {
            _first = first;
            _second = second;
            _third = third;
        }

        public double First
        {
            get { return _first; }
        }

        public double Second
        {
            get { return _second; }
        }

        public double Third
        {
            get { return _third; }
        }
    }
}
