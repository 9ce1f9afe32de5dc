/// <summary>
/// Client side of friend rooms. The Query methods send client-to-server messages through Network:
/// JoinRoom carries a room code, EndHost takes a completion callback, and the others are empty. The
/// properties return Network's events for the server-to-client replies: Already carries the
/// opponent's name, Hosting the room code, and LeaveRoom and RoomNoFound carry nothing.
/// </summary>
public class FriendMatchMgr {
	public static FriendMatchMgr sington => Sington<FriendMatchMgr>.instance;

	public ValEvent<Already> onAlready => Network.sington.OnGetMsg<Already>();
	public ValEvent<Hosting> hostSuccess => Network.sington.OnGetMsg<Hosting>();
	public ValEvent<LeaveRoom> onGuestLeave => Network.sington.OnGetMsg<LeaveRoom>();
	public ValEvent<RoomNoFound> onRoomNoFound => Network.sington.OnGetMsg<RoomNoFound>();

	public void QueryJoinRoom(string _code) {
		Network.sington.SendMsg<JoinRoom>(new JoinRoom {
			roomCode = _code
		});
	}

	public void QueryStartHost() {
		Network.sington.SendMsg<StartHost>();
	}

	public void QueryEndHost(System.Action _done) {
		Network.sington.SendMsg<EndHost>(new EndHost(), _done);
	}

	public void QueryNotYou() {
		Network.sington.SendMsg<NotYou>();
	}

	public void QueryStartMatch() {
		Network.sington.SendMsg<StartMatch>();
	}

	[S2CMessage]
	public class Already {
		public string opponentName;
	}

	[S2CMessage]
	public class Hosting {
		public string roomCode;
	}

	[S2CMessage]
	public class LeaveRoom {}

	[S2CMessage]
	public class RoomNoFound {}

	[C2SMessage]
	private class JoinRoom {
		public string roomCode;
	}

	[C2SMessage]
	private class StartHost {}

	[C2SMessage]
	private class EndHost {}

	[C2SMessage]
	private class NotYou {}

	[C2SMessage]
	private class StartMatch {}
}
