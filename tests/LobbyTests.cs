/*
 * Checks the join-room ticket and lobby session ids. A ticket reads back its constructor values
 * through IJoinRoomTicket until it is marked invalid, and session ids act as dictionary keys
 * through their equality comparer.
 */
using System.Collections.Generic;
using DRADAVIO.Client;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void JoinRoomTicketReadsBackAndTurnsInvalid()
    {
        var ticket = new JoinRoomTicket(7, 42, "xpn.example:5000", 3, new Room());
        IJoinRoomTicket held = ticket;

        Assert.Equal(7u, held.GetLobbyId());
        Assert.Equal(42u, held.GetRoomId());
        Assert.Equal("xpn.example:5000", held.GetXPNAddr());
        Assert.Equal((byte)3, held.GetSessionType());
        Assert.True(held.IsValid());
        // SetInvalid on the class shows through the interface too.
        ticket.SetInvalid();
        Assert.False(held.IsValid());

        // A ticket can be built with no room, and OnInvalidTime with 0 also makes it invalid.
        var timed = new JoinRoomTicket(7, 43, "a", 1, null);
        timed.OnInvalidTime(0);
        Assert.False(timed.IsValid());
    }

    [Fact]
    public void LobbySessionIdsAsDictionaryKeys()
    {
        var sessions = new Dictionary<LobbySessionId, string>(new LobbySessionIdEqualityComparer());

        sessions[new LobbySessionId(100, 1)] = "user";
        sessions[new LobbySessionId(100, 1)] = "same user";
        sessions[new LobbySessionId(101, 1)] = "other user";
        sessions[new LobbySessionId(100, 2)] = "other lobby";
        sessions[new LobbySessionId(1)] = "anonymous";
        sessions[new LobbySessionId(1)] = "another anonymous";

        // Equal ids replace each other's entries. The pairs (100, 1), (101, 1) and (100, 2), and
        // the one-argument id 1, leave four entries.
        Assert.Equal(4, sessions.Count);
        Assert.Equal("same user", sessions[new LobbySessionId(100, 1)]);
        Assert.Equal("another anonymous", sessions[new LobbySessionId(1)]);
        Assert.Equal("other lobby", sessions[new LobbySessionId(100, 2)]);
    }
}
