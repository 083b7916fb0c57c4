/*
 * Object pool choice by scene, with explicit values 0 to 2.
 */
using BelriNex.Unity.Game.Common;

namespace BelriNex.Unity.Game {
    public enum WhatPoolUsing {
        Battle = 0,
        Home = 1,
        Pve = 2,
    }
}
