/*
 * Pairs a TimeSpan with an int price; both are zero in a default value.
 */
using BelriNex.Model.Types;
using System;

namespace BelriNex.Model.Config
{
    public struct ImmediateCost
    {
        public TimeSpan Time;
        public int Price;
    }
}
