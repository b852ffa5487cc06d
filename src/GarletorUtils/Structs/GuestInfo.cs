using System.Collections.Generic;

namespace GarletorUtils.Structs
{
    /// <summary>One contact of a reservation.</summary>
    public struct GuestInfo
    {
        public string Name;
        public string Cell;
        public string Tel;
        public string ContactText1;
        public string ContactText2;
    }

    /// <summary>Products and the number of reservations on them in a period.</summary>
    public struct AvailableProductType
    {
        public List<int> ProductID;
        public int Count;
    }
}
