/*
 * Unity startup component. Awake points the window root at mainCanvas, sets the BGM from
 * PlayerPrefs and starts connecting. After a successful connect it runs Network's message monitor
 * as a coroutine, shows server errors, listens for OK and signs in with the device ID. On OK, the
 * first launch sets flags and offers the guide, while later launches open the main window. The
 * Escape key goes to the top window, and quitting disconnects.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Launch : MonoBehaviour {
	public static AudioSource bgm { get; private set; }

	public Canvas mainCanvas;

	private void Awake() {
		BaseWindow.InitRoot(mainCanvas.transform);
		bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
		// Any stored value above zero mutes the BGM; with no stored value it is unmuted.
		bgm.mute = PlayerPrefs.GetInt("muteBGM", 0) > 0;
		bgm.volume = PlayerPrefs.GetFloat("Volume", 1);
		this.InitConnection();
	}

	private async void InitConnection() {
		if (!await Network.sington.Connect()) {
			EmergeMessage.Emerge("连接服务器失败");
			return;
		}
		this.StartCoroutine(Network.sington.MsgMonitor());
		Network.sington.OnGetMsg<SeverError>().Add(_error =>
            EmergeMessage.Emerge(_error.error));
		// The OK listener is added before sign-in, so the reply already has a handler when it
		// arrives.
		Network.sington.OnGetMsg<OK>().Add(this.ConnectOK);
		this.Login(SystemInfo.deviceUniqueIdentifier);
	}

	private void Login(string userId) {
		PlayerInfoMgr.sington.SignIn(userId);
	}

	private void PopError(string err) {
		PopWindow.Adapt(err).Push("退出", () => Application.Quit()).Confirm();
	}

	private void ConnectOK(OK _msg) {
		// The launchGameOnce flag is set straight away, so the guide prompt appears on the first
		// successful connect only.
		if (PlayerPrefs.GetInt("launchGameOnce", 0) == 0) {
			PlayerPrefs.SetInt("launchGameOnce", 1);
			PlayerPrefs.SetInt("hasNewSkill", 1);
			PopWindow.Adapt("此游戏没有新手引导流程，强烈建议初次游戏前查看教学页面以了解玩法规则。")
				.Push("跳过", () => MainWindow.sington.Show())
				.Push("查看", () => {
					MainWindow.sington.Show();
					GuideWindow.sington.Show();
				}).Confirm();
		} else {
			MainWindow.sington.Show();
		}
	}

	private void OnApplicationQuit() {
		Sington<Network>.instance.Disconnect();
	}

	private void Update() {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			BaseWindow.EscapeTopWindow();
		}
	}

	[S2CMessage]
	private class OK {
		
	}
}
