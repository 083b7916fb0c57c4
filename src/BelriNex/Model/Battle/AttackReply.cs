/*
 * Plain data returned for an attack, holding its result, defender, pick stats, a fake-revenge flag
 * and a patch count; ToString prints only three of these fields.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
    [Dto]
    public struct AttackReply {
        public AttackResult Result;
        public Defender Defender;
        public PickStats Stats;
        public bool FakeRevenge;
        public int PatchReses;

        public override string ToString() {
            return String.Format("{{Result: {0}, Defender: {1}, Fake: {2}}}", Result, Defender, FakeRevenge);
        }
    }
}
