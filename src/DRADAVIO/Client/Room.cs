namespace DRADAVIO.Client
{
    /// <summary>
    /// A lobby room, carried by the room answers and the join ticket.
    /// </summary>
    public class Room
    {
    }
}
