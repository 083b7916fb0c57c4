/*
 * Records and replays player actions as a byte stream. Each record is a 7-bit encoded ticksLeft, a
 * one-byte BattleAction code and, for UseUnit only, a one-byte unit index plus the raw x and y of
 * the position. StartReading must run before DoActions, HasMoreAddUnits or ToString, because it
 * builds the reader they use and pre-reads the first record's time into _next.
 */
using Common;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

using FP = Common.Geometry.FInt;

namespace BelriNex.Model.Battle
{
	public class BattleActions
	{
        #region Private Fields

		private readonly ByteWriter _actions = new ByteWriter(4096, 65536);

		private ByteReader _reader;

		/// <summary>
		/// Time of the next pending record, already consumed from the reader, or -1 once the stream
		/// is exhausted.
		/// </summary>
		private int _next;

        #endregion Private Fields

        #region Public Constructors

		public BattleActions()
		{
		}

        #endregion Public Constructors

        #region Public Methods

		public void WriteUnit(int ticksLeft, int index, FVector pos)
		{
		    _actions.Write7BitEncodedInt(ticksLeft); // time                         
            _actions.WriteUInt8((int) BattleAction.UseUnit); // action			    
            _actions.WriteUInt8(index); // unit                
            _actions.Write7BitEncodedInt(pos.X.RawValue); // x
		    _actions.Write7BitEncodedInt(pos.Y.RawValue); // y

		}

		public void WriteStop(int ticksLeft = 0)
		{
			_actions.Write7BitEncodedInt(ticksLeft);
			_actions.WriteUInt8((int)BattleAction.Stop);
		}

		public void WriteIdle(int ticksLeft)
        {
            _actions.Write7BitEncodedInt(ticksLeft);
            _actions.WriteUInt8((int)BattleAction.Idle);
        }

		public bool HasActions()
		{
			return _actions.Position > 0;
		}

		public override string ToString()
		{
			return string.Format("BattleActions: length {0}, left {1}, has units {2}", _reader.Data.Length, _reader.Left, HasMoreAddUnits());
		}

		public bool HasMoreAddUnits()
		{
			int position = _reader.Position;
			bool result = false;
			// Scans from the reader's current spot, which sits just after a time value, so each
			// step reads an action code and then skips the following time; it stops at the first
			// UseUnit and so never has to skip unit data.
			while (_reader.Left > 0)
			{
				var ba = (BattleAction) _reader.ReadUInt8();
				if (ba == BattleAction.UseUnit)
				{
					result = true;
					break;
				}

				if (_reader.Left>0)
					_reader.Read7BitEncodedInt();//time
			}

			_reader.Rewind(position);

			return result;
		}

		public ByteView ActionsAfter(int position)
		{
			return _actions.SubView(position);
		}

		public void AddActions(IByteView view)
		{
			_actions.WriteBytes(view);
		}

		public void StartReading()
		{
			_reader = new ByteReader(_actions);
			_next = _reader.Left>0 ? _reader.Read7BitEncodedInt() : -1;
		}

		public BattleActionResult DoActions(Battle battle)
		{
			// Ticks count down, so a record fires once TicksLeft falls to its time: with _next at
			// 100, nothing runs at 101 and every record stamped 100 runs at 100. -1 ends the loop
			// for any TicksLeft of 0 or more.
			while (_next>=battle.TicksLeft)
			{
				var result = DoAction(battle);
				// The next time is read before the result is checked, so an action that fails is
				// not retried on the next call.
				_next = _reader.Left>0 ? _reader.Read7BitEncodedInt() : -1;
				if (result!=BattleActionResult.Success)
					return result;
			}
			return BattleActionResult.Success;
		}

		private BattleActionResult DoAction(Battle battle)
		{
			var action = (BattleAction) _reader.ReadUInt8();
			switch (action)
			{
				case BattleAction.UseUnit:
					var u = _reader.ReadUInt8();
					var x = _reader.Read7BitEncodedInt();
					var y = _reader.Read7BitEncodedInt();
					var pos = new FVector(x, y, true);
					return battle.DoUseUnit(u, pos, true);

				case BattleAction.Idle:
					return BattleActionResult.Success;

				case BattleAction.Stop:
					return battle.ShouldStop();

				default:
					return BattleActionResult.UnknownAction;
			}
		}

        #endregion Public Methods
    }
}
