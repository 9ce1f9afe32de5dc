/*
 * Manages one TCP connection that carries length-prefixed, encrypted message frames. Connect
 * starts a background Listen task, which reads each frame, decrypts and parses it, and queues the
 * result. MsgMonitor, run as a coroutine, drains that queue and hands each message to the ValEvent
 * that OnGetMsg registered for its runtime type. SendMsg converts, encrypts and writes a frame off
 * the main thread. Connect must succeed before MsgMonitor or SendMsg is used, since both rely on
 * client and writer.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class Network
{
	TcpClient client;
	BinaryWriter writer;
	Dictionary<Type,object> listenerMap = new Dictionary<Type,object>();
	// Filled on the reading thread and emptied on the main thread.
	ConcurrentQueue<object> msgQueue = new ConcurrentQueue<object>();
	
	public static Network sington{ get{ return Sington<Network>.instance; } }
	
	public async Task<bool> Connect()
	{
		client = new TcpClient();
		try{ await client.ConnectAsync(Config.serverHost,Config.serverPort); }
		catch{ return false; }
		
		new Task(Listen).Start();
		writer = new BinaryWriter(client.GetStream());
		return client.Connected;
	}
	
	void Listen()
	{
		using(var reader = new BinaryReader(client.GetStream()))
		{
			while(client.Connected)
			{
				try{
					// Each frame is a 4-byte length followed by that many bytes of payload.
					int length = reader.ReadInt32();
					byte[] buffer = ReadFrame(reader,length);
					
					buffer = MsgEncryptor.sington.Decrypt(buffer);
					
					msgQueue.Enqueue(MsgBufferConverter.sington.Parse(buffer));
				}
				// The peer closed the connection: Connected stays true, so close it to end the loop.
				catch(EndOfStreamException){ client.Close(); }
				catch(Exception ex){ Debug.Log(ex); }
			}
		}
	}
	
	static byte[] ReadFrame(BinaryReader reader,int length)
	{
		if(length < 0) throw new ArgumentOutOfRangeException("length");
		
		using(var stream = new MemoryStream())
		{
			byte[] chunk = new byte[4096];
			while(stream.Length < length)
			{
				// Reads at most 4096 bytes per call and never past the end of the frame. A return
				// of 0 means end of stream, so the buffer comes back short.
				int read = reader.Read(chunk,0,(int)Math.Min(chunk.Length,length - stream.Length));
				if(read == 0) break;
				stream.Write(chunk,0,read);
			}
			return stream.ToArray();
		}
	}
	
	public IEnumerator MsgMonitor()
	{
		while(client.Connected)
		{
			yield return new WaitUntil(()=>msgQueue.Count>0);
			
			object msg;
			msgQueue.TryDequeue(out msg);
			
			// Messages with no listener registered for their exact type are dropped.
			if(!listenerMap.ContainsKey(msg.GetType())) continue;
			
			IValEvent handler = (IValEvent)listenerMap[msg.GetType()];
			
			handler.Invoke(msg);
		}
	}
	
	public async void SendMsg<TMsg>(TMsg msg,Action done=null)
	{
		var rslt = await Task.Run(()=>{
			try
			{
				byte[] buffer = MsgBufferConverter.sington.Convert(msg);
				buffer = MsgEncryptor.sington.Encrypt(buffer);
				// One frame at a time, so frames sent at once don't interleave.
				lock(writer)
				{
					writer.Write(buffer.Length);
					writer.Write(buffer);
				}
				return true;
			}
			catch(Exception ex){
				Debug.Log(ex);
				EmergeMessage.Emerge("服务器连接异常");
				return false;
			}
		});
		
		if(rslt) done?.Invoke();
	}
	
	public void SendMsg<TMsg>() where TMsg:new()
	{
		SendMsg(new TMsg());
	}
	
	public ValEvent<TMsg> OnGetMsg<TMsg>()
	{
		object rslt;
		if(!listenerMap.TryGetValue(typeof(TMsg),out rslt))
		{
			// Created on first request, so that listeners and MsgMonitor share one event per
			// message type.
			listenerMap[typeof(TMsg)] = rslt = new ValEvent<TMsg>();
		}
		return (ValEvent<TMsg>)rslt;
	}
	
	public void Disconnect()
	{
		// Closed even when the connection has dropped; writer is null if it never connected.
		if(client != null)
		{
			client.Close();
			writer?.Dispose();
		}
	}
}
