/// <summary>
/// The method halves of PaymentTerminal's field-only holders: each Run passes its fields to the
/// matching listener call on the thread that runs it.
/// </summary>
internal sealed partial class PaymentTerminal
{
	private sealed partial class DisplayArgs
	{
		internal void Run()
		{
			this.Owner.GetListener().OnPowerOnIccResult(this.Flag, this.Text, this.Suffix, this.Count);
		}
	}

	private sealed partial class FlagHolder
	{
		internal void Run()
		{
			this.Owner.GetListener().OnPowerOffIccResult(this.Flag);
		}
	}

	private sealed partial class ObjectMapHolder
	{
		internal void Run()
		{
			this.Owner.GetListener().OnApduResult(this.Flag, this.Map);
		}
	}

	/// <summary>
	/// The reader's application list also sets how many slots SetSlot accepts.
	/// </summary>
	private sealed partial class StringListHolder
	{
		internal void Run()
		{
			this.Owner.slotCount = this.List.Count;
			this.Owner.GetListener().OnRequestSelectApplication(this.List);
		}
	}

	private sealed partial class TextHolder
	{
		internal void Run()
		{
			this.Owner.GetListener().OnRequestOnlineProcess(this.Text);
		}
	}

	private sealed partial class CommandClosure
	{
		internal void Run()
		{
			this.Owner.GetListener().OnRequestDisplayText(this.Command);
		}
	}

	private sealed partial class PsClosure
	{
		internal void Run()
		{
			this.Owner.GetListener().OnBatteryLow(this.Payload);
		}
	}
}
