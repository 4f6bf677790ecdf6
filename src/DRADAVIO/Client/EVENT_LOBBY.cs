namespace DRADAVIO.Client
{
    /// <summary>
    /// The lobby's answer to a create-room request.
    /// </summary>
    public class EVT_LOBBY_ANS_CREATE_ROOM
    {
    }

    /// <summary>
    /// The lobby's answer to a join-room request.
    /// </summary>
    public class EVT_LOBBY_ANS_JOIN_ROOM
    {
    }

    /// <summary>
    /// The lobby's answer to a restore-room request.
    /// </summary>
    public class EVT_LOBBY_ANS_RESTORE_ROOM
    {
    }
}
