/*
 * Exercises the library's argument containers and keyword tables with no connection at all:
 * packing an Arguments and reading it back, converting text held in an Arg, replacing a key's
 * value in place, mapping keyword names and ids, refusing null keys, and naming enum values. Each
 * test builds its own objects and shares no state with the others.
 */
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;
using Xunit;

public class ArgumentsTests
{
	[Fact]
	public void PackedArgumentsUnpackWithEveryKeyAndValue()
	{
		Arguments nested = new Arguments();
		nested.SetValue("5001", 1);
		Arguments args = new Arguments();
		args.SetValue(Enum_CtiOs.CTIOS_EVENTID, (int)EventID.eSetAgentModeEvent);
		args.SetValue(Enum_CtiOs.CTIOS_UNIQUEOBJECTID, "agent.1");
		args.SetValue(Enum_CtiOs.CTIOS_AGENTSTATE, -300);
		args.SetValue("Event1", true);
		args.SetValue(Enum_CtiOs.CTIOS_PERIPHERALONLINESTATUS, nested);

		Serialize packed = new Serialize(4000);
		// A count above zero from Pack2 is taken as success, and the unpack reads only
		// packed.GetLength() bytes of the result.
		Assert.True(ArgPackager.Pack2(packed, args) > 0);
		Arguments back = (Arguments)ArgPackager.Unpack2(new Serialize(packed.GetBytes(), packed.GetLength(), 4000));

		// Five keys went in, so five must come out, and the event id is read back by its keyword
		// and the object id by the plain text "UniqueObjectID", so a keyword and its name reach
		// the same element.
		Assert.Equal(5, back.NumElements());
		Assert.True(back.GetValueInt(Enum_CtiOs.eEventName, out int eventId));
		Assert.Equal((int)EventID.eSetAgentModeEvent, eventId);
		Assert.True(back.GetValueString("UniqueObjectID", out string uid));
		Assert.Equal("agent.1", uid);
		Assert.True(back.GetValueInt(Enum_CtiOs.CTIOS_AGENTSTATE, out int state));
		Assert.Equal(-300, state);
		Assert.True(back.GetValueBool("Event1", out bool flag));
		Assert.True(flag);
		Assert.True(back.GetValueArray(Enum_CtiOs.CTIOS_PERIPHERALONLINESTATUS, out Arguments inner));
		Assert.True(inner.GetValueInt("5001", out int online));
		Assert.Equal(1, online);

		// Data cut off inside an embedded array's key gives no half-read array.
		ArgArguments embedded = new ArgArguments();
		embedded.SetValue(nested);
		Arguments holder = new Arguments();
		holder.SetValue("Embedded", embedded);
		Serialize whole = new Serialize(4000);
		ArgPackager.Pack2(whole, holder);
		// Dropping the last 4 bytes ends the data inside the embedded array, and the holder is
		// expected back with zero elements rather than with a partial entry.
		Arguments cut = (Arguments)ArgPackager.Unpack2(new Serialize(whole.GetBytes(), whole.GetLength() - 4, 4000));
		Assert.Equal(0, cut.NumElements());
	}

	[Fact]
	public void TextThatIsNoNumberOrBooleanConvertsToNothing()
	{
		Arg nothing = new Arg();
		nothing.SetValue((string)null);
		Assert.False(nothing.GetValueBool(out bool flag));
		Arg huge = new Arg();
		// Twenty nines lie outside the int range, so the int conversion must fail; the same text
		// is no boolean either.
		huge.SetValue("99999999999999999999");
		Assert.False(huge.GetValueInt(out int number));
		Assert.False(huge.GetValueBool(out flag));
	}

	[Fact]
	public void OverwritingAKeyKeepsTheElementsInReach()
	{
		Arguments args = new Arguments();
		args.SetValue("a", 1);
		args.SetValue("b", 2);
		Assert.True(args.GetElementKey(1, out string key));
		Arg three = new Arg();
		three.SetValue(3);
		// Setting "a" again replaces its value; the checks after it show positions are 1-based and
		// a replacement leaves "a" first and "b" second.
		Assert.True(args.SetValue("a", three));
		Assert.True(args.GetElementKey(2, out key));
		Assert.Equal("b", key);
		Assert.True(args.GetElementInt(1, out int value));
		Assert.Equal(3, value);
	}

	[Fact]
	public void KeywordNamesRoundTripAndOtherTextStaysATextKey()
	{
		Assert.Equal(Enum_CtiOs.CTIOS_AGENTS, CtiOs_KeyStringMap.GetKeyID("Agents"));
		// Only the length of the keyword's name is checked here, not its text.
		Assert.Equal(14, CtiOs_KeyStringMap.GetKeyName(Enum_CtiOs.CTIOS_OBJECTID).Length);
		Assert.Equal(String_CtiOs.S_SAVEDLOGININFO, CtiOs_KeyStringMap.GetKeyName(Enum_CtiOs.CTIOS_SAVEDLOGININFO));
		// Text that matches no keyword maps to an id at or below ekwUnknownKeyword, so it stays a
		// text key.
		Assert.True((int)CtiOs_KeyStringMap.GetKeyID("agent.1") <= Int32_CtiOs.ekwUnknownKeyword);
	}

	[Fact]
	public void NullKeyIsRefused()
	{
		Arguments args = new Arguments();
		Assert.False(args.SetValue((string)null, "x"));
		Assert.False(args.GetValueString((string)null, out string value));
		Assert.Equal(0, args.NumElements());
	}

	[Fact]
	public void EnumStringsNameKnownValuesAndHexTheRest()
	{
		Assert.Equal("eAvailable", CtiOs_EnumStrings.AgentStateToString(AgentState.eAvailable));
		Assert.Equal("eCallBeginEvent", CtiOs_EnumStrings.EventIDToString(EventID.eCallBeginEvent));
		// 0x97 has no name in EventID, so its string is only expected to contain the hex digits.
		Assert.Contains("97", CtiOs_EnumStrings.EventIDToString((EventID)0x97));
	}
}
