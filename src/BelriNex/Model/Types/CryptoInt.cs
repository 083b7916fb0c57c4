namespace BelriNex.Model.Types {
    /// <summary>
    /// An int kept masked in memory, so a plain memory search does not find resource counts. It
    /// converts to and from int, and arithmetic goes through int.
    /// </summary>
    public struct CryptoInt {
        private static readonly int Mask = new System.Random().Next() | 1;

        // The default value (both zero) reads as 0.
        private int _key;
        private int _masked;

        public CryptoInt(int value) {
            _key = Mask;
            _masked = value ^ Mask;
        }

        public int Value {
            get { return _masked ^ _key; }
            set { _key = Mask; _masked = value ^ Mask; }
        }

        public static implicit operator int(CryptoInt value) {
            return value.Value;
        }

        public static implicit operator CryptoInt(int value) {
            return new CryptoInt(value);
        }

        public override bool Equals(object obj) {
            return obj is CryptoInt && ((CryptoInt) obj).Value == Value;
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public override string ToString() {
            return Value.ToString();
        }
    }
}
