namespace DRADAVIO.Client
{
    /// <summary>
    /// What the holder of a join-room ticket reads: where the room is, and whether the ticket
    /// still holds.
    /// </summary>
    public interface IJoinRoomTicket
    {
        bool IsValid();

        uint GetLobbyId();

        uint GetRoomId();

        string GetXPNAddr();

        byte GetSessionType();
    }
}
