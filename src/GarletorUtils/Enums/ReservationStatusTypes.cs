namespace GarletorUtils.Enums
{
    /// <summary>
    /// ReservationStatusID values. The statuses before check-in are lower than RoomOccupied.
    /// </summary>
    public enum ReservationStatusTypes
    {
        RoomOccupied = 2,
        Void = 5
    }
}
