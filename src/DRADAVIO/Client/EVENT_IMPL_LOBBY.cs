using System;
using System.Collections.Generic;

namespace DRADAVIO.Client
{
    /// <remarks>
    /// This is an internal class, and not intended to be instantiated by developer.
    /// You just give this instance to me as SetData's argument.
    /// </remarks>
    /// <seealso cref="Event"/>
    /// <seealso cref="DRADAVIOClient.SendEvent(Event)"/>
    internal class EVTIMPL_LOBBY_ANS_CREATE_ROOM : EVT_LOBBY_ANS_CREATE_ROOM
    {
        /// <summary>
        /// Room carried with the answer before it is handed on as the joined room.
        /// </summary>
        internal Room preroom_;
    }

    /// <remarks>
    /// This is an internal class, and not intended to be instantiated by developer.
    /// You just give this instance to me as SetData's argument.
    /// </remarks>
    /// <seealso cref="Event"/>
    /// <seealso cref="DRADAVIOClient.SendEvent(Event)"/>
    internal class EVTIMPL_LOBBY_ANS_JOIN_ROOM : EVT_LOBBY_ANS_JOIN_ROOM
    {
        internal Room preroom_;
    }

    /// <remarks>
    /// This is an internal class, and not intended to be instantiated by developer.
    /// You just give this instance to me as SetData's argument.
    /// </remarks>
    /// <seealso cref="Event"/>
    /// <seealso cref="DRADAVIOClient.SendEvent(Event)"/>
    internal class EVTIMPL_LOBBY_ANS_RESTORE_ROOM : EVT_LOBBY_ANS_RESTORE_ROOM
    {
        internal Room preroom_;
    }

    /// <remarks>
    /// This is an internal class, and not intended to be instantiated by developer.
    /// ITicket instance is instantiated in DRADAVIO, and managed by DRADAVIO.
    /// </remarks>
    /// <seealso cref="DRADAVIOClient.Join(IJoinRoomTicket)"/>
    internal sealed class JoinRoomTicket : IJoinRoomTicket
    {
        uint lobbyId_;
        uint roomId_;
        string xpnAddr_;
        byte sessionType_;
        Room room_;
        /// <summary>
        /// Starts true and only ever goes to false, either by the timer or by SetInvalid; nothing
        /// here makes a ticket valid again.
        /// </summary>
        bool isValid_;
        System.Threading.Timer invalidTimer_;
        
        public JoinRoomTicket(uint lobbyId, uint roomId, string xpnAddr, byte sessionType, Room room)
        {
            lobbyId_ = lobbyId;
            roomId_ = roomId;
            xpnAddr_ = xpnAddr;
            sessionType_ = sessionType;
            room_ = room;
            isValid_ = true;
            // Due time 60000 ms with an infinite period runs OnInvalidTime once, one minute after
            // creation, and never again; the state argument 0 is ignored by the callback.
            invalidTimer_ = new System.Threading.Timer(this.OnInvalidTime, 0, 60000, System.Threading.Timeout.Infinite);
        }

        public uint GetRoomId()
        {
            return roomId_;
        }

        public string GetXPNAddr()
        {
            return xpnAddr_;
        }        

        public byte GetSessionType()
        {
            return sessionType_;
        }

        public uint GetLobbyId()
        {
            return lobbyId_;
        }

        public bool IsValid()
        {
            return isValid_;
        }

        public void SetInvalid()
        {
            isValid_ = false;
        }

        public Room GetRoom()
        {
            return room_;
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the Unity main thread, so isValid_ can flip between a
        /// caller's IsValid check and its use of the ticket.
        /// </summary>
        public void OnInvalidTime(object state)
        {
            SetInvalid();
        }
    };

    internal class LobbySessionId
    {
        public bool anonymous_;
        public ulong usn_;
        public UInt32 lobbyId_;

        public LobbySessionId(ulong usn, UInt32 lobbyId)
        {
            anonymous_ = false;
            usn_ = usn;
            lobbyId_ = lobbyId;
        }

        /// <summary>
        /// Anonymous sessions all carry usn 0, so two anonymous ids in the same lobby compare equal
        /// under LobbySessionIdEqualityComparer.
        /// </summary>
        public LobbySessionId(UInt32 lobbyId)
        {
            anonymous_ = true;
            usn_ = 0;
            lobbyId_ = lobbyId;
        }
    }

    internal class LobbySessionIdEqualityComparer : IEqualityComparer<LobbySessionId>
    {
        public LobbySessionIdEqualityComparer()
        { 
        }

        /// <summary>
        /// Both arguments are dereferenced, so a null LobbySessionId throws here rather than
        /// comparing unequal.
        /// </summary>
        public bool Equals(LobbySessionId s1, LobbySessionId s2)
        {
            if (s1.anonymous_ == s2.anonymous_ &&
                s1.usn_ == s2.usn_ &&
                s1.lobbyId_ == s2.lobbyId_)
                return true;

            return false;
        }

        public int GetHashCode(LobbySessionId s)
        {
            // Hashes on lobbyId_ alone, so sessions in the same lobby share a bucket and Equals
            // separates them by anonymous_ and usn_.
            return (int)s.lobbyId_;
        }
    }
}
