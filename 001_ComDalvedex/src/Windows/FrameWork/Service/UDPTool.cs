using Com.Dalvedex.Common;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Newtonsoft.Json;

namespace Com.Dalvedex.Windows.FrameWork.Service
{
    public class UDPTool
    {
        public class MsgData
        {
            public int udpType { get; set; }
            public String msg { get; set; }
            public String version { get; set; }
        }

        public class HttpData
        {
            public String HttpServerIp { get; set; }
            public int HttpServerPort { get; set; }
            public String version { get; set; }
        }

        public delegate void DevSendHandler(bool connectBool, HttpData msg);

        public event DevSendHandler DevSendEvent;

        private string TAG = "UDP";
        private int sendPort = 38465; //UDP 发送端口
        private int rcvPort = 38463; //UDP 接收端口
        public bool startSENDBool = true; //UDP发送线程启动
        public bool startRCVBool = true; //UDP接收线程启动
        private String RCV_TOKEN = "tell me you ip";
        private int UDP_RCV_TYPE = 888;
        private int UDP_SEND_TYPE = 999;
        private UdpClient UDPrece;

        public static UDPTool Instance = new UDPTool();

        private static string BROADCAST_ADDRESS = "255.255.255.255"; //广播地址



        public void SetDevSendEvent(DevSendHandler handler)
        {
            if (Equals(null, DevSendEvent))
            {
                DevSendEvent += handler;
            }
        }


        /**
        启动UDP监听。
        */
        public void Start()
        {
            startSENDBool = true;
            startRCVBool = true;
            RecvThread();
            Log.WriteLog(TAG, "局域网内发现域名服务已开启");
        }



        private void Init()
        {
            UdpClient sendClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            IPEndPoint iep = new IPEndPoint(IPAddress.Broadcast, sendPort);
            SendDevConnectStatas(false, null);
            while (startSENDBool)
            {
                string json = JsonTool.Serialize(new MsgData() { udpType = UDP_SEND_TYPE, msg = RCV_TOKEN, version = "2.0" });
                Log.WriteLog(TAG, "Send()  = " + json);
                byte[] message = Encoding.Default.GetBytes(json);
                sendClient.Send(message, message.Length, iep);
                System.Threading.Thread.Sleep(2000);
            }
        }

        //接受线程
        private void RecvThread()
        {
            Thread thread = new Thread(Init);
            thread.Start();
            UDPrece = new UdpClient(new IPEndPoint(IPAddress.Any, rcvPort));
            ThreadPool.QueueUserWorkItem(o =>
            {
                IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
                while (startRCVBool)
                {
                    try
                    {
                        byte[] receiveBytes = UDPrece.Receive(ref ipep);
                        String msg = Encoding.Default.GetString(receiveBytes);
                        if (msg == null || msg.Length < 4)
                        {
                            continue;
                        }

                        Log.WriteLog(TAG, "RecvThread() " + msg);
                        MsgData msgData = JsonTool.Deserialize<MsgData>(msg);
                        if (msgData.udpType == UDP_RCV_TYPE)
                        {
                            startSENDBool = false; //我已经知道server的ip

                            if (msgData.version == "2.0" && msgData.msg != RCV_TOKEN)
                            {
                                //2.0 返回ip & Port
                                HttpData httpData = JsonTool.Deserialize<HttpData>(msgData.msg);
                                SendDevConnectStatas(true, httpData);
                            }
                        }
                        else
                        {
                            Log.WriteLog(TAG, "RecvThread() msg = " + msg);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /**
        终止UDP监听。
        */
        public void Stop()
        {
            startRCVBool = false;
            startSENDBool = false;
            if (!Equals(null, UDPrece))
            {
                UDPrece.Close();
            }
            SendDevConnectStatas(false, null);
        }

        private void SendDevConnectStatas(bool connectBool, HttpData msg)
        {
            if (!Equals(null, DevSendEvent))
            {

                DevSendEvent(connectBool, msg);


            }


        }


    }
}
