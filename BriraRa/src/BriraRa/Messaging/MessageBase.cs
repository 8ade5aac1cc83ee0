/*
 * Each message's identity is the string from the abstract SerializeToString. ToString, the
 * implicit string conversion, Equals and GetHashCode all use that string, so two messages are
 * equal exactly when their strings match, whatever else they carry.
 */
using BriraRa.Entities;

namespace BriraRa.Messaging
{
	public abstract class MessageBase
	{
		protected MessageBase()
		{
		}

		protected abstract string SerializeToString();

		public override string ToString()
		{
			return SerializeToString();
		}

		public static implicit operator string(MessageBase input)
		{
			return input.SerializeToString();
		}

		public override bool Equals(object obj)
		{
			var target = obj as MessageBase;
			if (target == null)
				return false;

			return this.SerializeToString() == target.SerializeToString();
		}

		public override int GetHashCode()
		{
			return this.SerializeToString().GetHashCode();
		}
	}
}
