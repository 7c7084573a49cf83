// Plain stand-in for Zenrolor.Equips, the runtime's equipment layer and the PLC behind it:
// each BaseEquip holds the PLC data values set on it, and Factory reads "Equip.Data" from them.
using System.Collections.Generic;

namespace Zenrolor.Equips
{
    public class BaseEquip
    {
        public Dictionary<string, int[]> Data = new Dictionary<string, int[]>();
    }

    public class Factory
    {
        public static readonly Factory Instance = new Factory();
        public Dictionary<string, BaseEquip> AllEquips = new Dictionary<string, BaseEquip>();

        public bool Read(string dataName, ref int[] values)
        {
            string[] parts = dataName.Split(new char[] { '.' }, 2);
            BaseEquip equip;
            if (parts.Length < 2 || !AllEquips.TryGetValue(parts[0], out equip) || !equip.Data.ContainsKey(parts[1]))
                return false;
            values = equip.Data[parts[1]];
            return true;
        }
    }
}
