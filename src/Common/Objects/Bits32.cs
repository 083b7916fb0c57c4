namespace Common.Objects
{
    /// <summary>
    /// 32 boolean flags packed into an int.
    /// </summary>
    public struct Bits32
    {
        public int Data;

        public Bits32(int data)
        {
            Data = data;
        }

        public bool this[int bit]
        {
            get { return (Data & (1 << bit)) != 0; }
            set { Data = value ? Data | (1 << bit) : Data & ~(1 << bit); }
        }
    }
}
