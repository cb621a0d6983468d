using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 叫号服务器：叫号屏以 TCP 连接本机（本机设置 jiaohaoport，默认 8092），
    /// 每条叫号记录以一行 JSON 推送给所有连接，并记入 MachineJiaoHaoRecord
    /// </summary>
    public static class CallNumServer
    {
        private static readonly object lockObj = new object();
        private static readonly List<TcpClient> clients = new List<TcpClient>();
        private static TcpListener listener;

        /// <summary>
        /// 监听端口
        /// </summary>
        public static int Port
        {
            get { return Settings.GetLocalSetting<int>("jiaohaoport", 8092); }
        }

        /// <summary>
        /// 开始监听（已开启时先停止）；端口被占用时抛出异常
        /// </summary>
        public static void Start()
        {
            lock (lockObj)
            {
                StopListener();
                listener = new TcpListener(IPAddress.Any, Port);
                listener.Start();
                TcpListener current = listener;
                new Thread(() => AcceptLoop(current)) { IsBackground = true, Name = "CallNumServer" }.Start();
            }
            Log.WriteLog("CallNumServer", "叫号服务器已开启，端口" + Port);
        }

        /// <summary>
        /// 停止监听并断开所有叫号屏
        /// </summary>
        public static void Stop()
        {
            lock (lockObj)
            {
                StopListener();
            }
        }

        private static void StopListener()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            foreach (TcpClient client in clients)
            {
                client.Close();
            }
            clients.Clear();
        }

        private static void AcceptLoop(TcpListener current)
        {
            while (true)
            {
                try
                {
                    TcpClient client = current.AcceptTcpClient();
                    lock (lockObj)
                    {
                        clients.Add(client);
                    }
                    Log.WriteLog("CallNumServer", "叫号屏已连接:" + client.Client.RemoteEndPoint);
                }
                catch (Exception)
                {
                    //监听已停止
                    return;
                }
            }
        }

        /// <summary>
        /// 推送一条叫号记录（JiaoHaoRecord.UID）给所有叫号屏
        /// </summary>
        public static void SendJiaoHaoRecord(string recordID)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM JiaoHaoRecord WHERE UID = ?", new object[] { recordID });
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            DataRow record = dt.Rows[0];
            byte[] data = Encoding.UTF8.GetBytes(JsonTool.Serialize(record.ToDictionary()) + "\n");
            List<TcpClient> sent = new List<TcpClient>();
            lock (lockObj)
            {
                foreach (TcpClient client in clients.ToArray())
                {
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                        sent.Add(client);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("CallNumServer SendJiaoHaoRecord() 断开叫号屏:" + ex.Message);
                        client.Close();
                        clients.Remove(client);
                    }
                }
            }
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            foreach (TcpClient client in sent)
            {
                DataManager.Instance.ExecuteNonQuery("INSERT INTO MachineJiaoHaoRecord(UID,StoreID,JiaoHaoRecordUID,MachineID,ZhuoTaiName,DishName,Memo,AddUser,AddTime,UpdateUser,UpdateTime) VALUES(?,?,?,?,?,?,?,?,?,?,?)",
                    new object[] { CommonTool.GetGuid(), UserManager.CurrentStoreID, recordID, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(),
                        record["ZTName"].ToString(), record["DishName"].ToString(), "", UserManager.CurrentUserID ?? "", now, UserManager.CurrentUserID ?? "", now });
            }
        }
    }
}
