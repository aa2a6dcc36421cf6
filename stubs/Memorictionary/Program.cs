// Stand-in for Memorictionary, the program that receives words from Quidic: it connects to the
// remote object that Quidic serves at ipc://quid_mem/remoteObj and prints the keyword of each new
// message until it is stopped.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Ipc;

namespace Memorictionary
{
    class Program
    {
        static void Main()
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            var remoteObj = (RemoteObject)Activator.GetObject(typeof(RemoteObject), "ipc://quid_mem/remoteObj");
            long lastTime = DateTime.Now.ToBinary();
            Console.WriteLine("Memorictionary: waiting for words from Quidic");
            while (true)
            {
                try
                {
                    if (remoteObj.lastUpdateTime != lastTime)
                    {
                        foreach (var msg in remoteObj.ListMessage)
                        {
                            if (msg.Enable && DateTime.FromBinary(msg.Dt) > DateTime.FromBinary(lastTime) && (string)msg.dic["method"] == "search")
                            {
                                Console.WriteLine(msg.dic["keyword"]);
                                lastTime = msg.Dt;
                            }
                        }
                    }
                }
                catch (RemotingException)
                {
                    // Quidic is not running yet.
                }
                Thread.Sleep(200);
            }
        }
    }
}
