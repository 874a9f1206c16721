/*
 * Drives a Modbus RTU master over one serial port. The constructor only stores port settings.
 * openUartOfModbus opens the port, and startModbusWork starts a 20 ms timer whose ticks send read
 * requests to the registered slaves one at a time. sendModbusMsg sends a one-off command that
 * pauses that polling. Incoming bytes are gathered into one reply in the DataReceived handler,
 * raised as M00, then checked by msgDecode, which reports through the decode event and lets
 * polling resume after a write reply. The scan fields are shared by the caller's thread, the timer
 * callback and the serial receive thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO.Ports;
using System.Threading;


namespace uartMD_Dll
{
    public class ModbusRTU_Lib
    {
        /// <summary>
        /// 串口
        /// </summary>
        SerialPort myUartFy = new SerialPort();


        /// <summary>
        /// 导出的事件函数
        /// 
        /// 原理：
        /// 类异步通知客户端函数 ModbusRTU，“E00”=串口不存在或打开失败。“E01”=串口名为空。“E02”=停止位非法，“E03”=校验位非法，“Y00”=打开成功，“F00”发送成功，“M00”=收到数据
        /// </summary>
        public delegate void ModbusRTU_EventHandler(string result, byte[] msg);
        /// <summary>
        /// The msg argument carries the received frame only with M00; every other code passes null.
        /// The event is raised on whichever thread hit the condition, including the serial receive
        /// thread.
        /// </summary>
        public event ModbusRTU_EventHandler ModbusRTU_EventCallback;
        public delegate void ModbusRTU_DecodeHandler(string result,byte[] msg);
        /// <summary>
        /// msgDecode raises this with the whole reply. AE0 is a frame from a slave other than the
        /// last one addressed, PE0 an exception reply and CE0 a CRC mismatch. A good reply gives
        /// D01 to D06, D0F or D10 after its function code, and any other code gives D00.
        /// </summary>
        public event ModbusRTU_DecodeHandler ModbusRTU_DecodeCallback;

        /// <summary>
        /// 串口号字符串。首字母大写。如COM1）
        /// </summary>
        private string mComNum;


        /// <summary>
        /// 串口波特率
        /// </summary>
        private int mBaud = 9600;


        /// <summary>
        /// 串口数据位
        /// </summary>
        private int mDataLen = 8;


        /// <summary>
        /// 串口校验位
        /// </summary>
        private string mChkLen = "None";


        /// <summary>
        /// 串口停止位
        /// </summary>
        private string mStopLen = "1";



        /// <summary>
        /// 20ms定时器，用于modbus读取槽函数
        /// </summary>
        private System.Timers.Timer vTimer;





        /// <summary>
        /// 存储需要轮训的节点存储列表。
        /// </summary>
        private List<DeviceMdEnty> mListDeviceNode = new List<DeviceMdEnty>();

        /// <summary>
        /// 轮训定时器步骤，找到第0个节点或者已 经更新的最后的一个节点
        /// </summary>
        private int sScanStep = 0;
        /// <summary>
        /// 定位到第几个设备地址了
        /// </summary>
        private int sScanWhich = 0;
        /// <summary>
        /// 等待的时间，太久，则放弃不等了。
        /// </summary>
        private int sScanWaitTime = 0;
        /// <summary>
        /// 轮训代理定时延时时间。20ms
        /// </summary>
        private int sScanDelayTime = 0;
        /// <summary>
        /// 因人为手动控制等，造成的冲突
        /// </summary>
        private bool sHandCmd =false;

        /// <summary>
        /// 默认不工作，不扫描
        /// </summary>
        private bool sStartModbusWork=false;
        /// <summary>
        /// (20ms)轮训的时间阈值。
        /// </summary>
        private int sScanTimeThr=2;


        /// <summary>
        /// 临时发生向给谁发送的设备地址。
        /// </summary>
        private int sTempSlaveAddr = 0;









        #region Init_Functions
        /// <summary>
        /// Only stores the settings; nothing is checked until openCom. scantime is in 20 ms ticks,
        /// so 5 means one poll request about every 100 ms.
        /// </summary>
        public ModbusRTU_Lib(string comnum,int buad,int dataLen,string chklen,string stoplen,int scantime)
        {
            this.mComNum = comnum;
            this.mBaud = buad;
            this.mDataLen = dataLen;
            this.mChkLen = chklen;
            this.mStopLen = stoplen;
            // Values below 1 are raised to 1, so 0 or -3 polls on every tick.
            if (scantime < 1)
            {
                sScanTimeThr = 1;
                
            }
            else
            {
                this.sScanTimeThr = scantime;
            }

            clearAllModbusSalve();
            this.myUartFy.DataReceived += new SerialDataReceivedEventHandler(ComPort_DataReceived);
            //定义超时 这个 可以让waitting 自动退出等待。
            this.myUartFy.ReadTimeout = 1000;
            // DataReceived fires once at least one byte is waiting, so the handler must collect
            // the rest of the reply itself.
            this.myUartFy.ReceivedBytesThreshold = 1;
            this.myUartFy.Close();
        }

        #endregion

        #region List_Fucntions 成员列表处理函数


        /// <summary>
        /// 清空
        /// </summary>
        public void clearAllModbusSalve()
        {
            if (mListDeviceNode != null)
                mListDeviceNode.Clear();

        }
        /// <summary>
        /// 删除指定地址的节点
        /// </summary>
        /// <param name="whichAddr"></param>
        public void deletAllModbusSalve(int whichAddr)
        {
            if (mListDeviceNode != null)
            {
                // Removes every node with that address, not just the first. The scan loop resets
                // sScanWhich to 0 when it points past the end of the shorter list.
                mListDeviceNode.RemoveAll(sNode => sNode.xSlaveAddr == whichAddr);
            }

        }
        /// <summary>
        /// 添加轮训节点
        /// </summary>
        /// <param name="xDeviceMdEnty"></param>
        public void addModbusSlaveScanList(DeviceMdEnty xDeviceMdEnty)
        {
            // No duplicate check: a node added twice is polled twice per round.
            mListDeviceNode.Add(xDeviceMdEnty);
        }

        #endregion



        #region COM_Functions 串口处理函数
        /// <summary>
        /// 关闭com串口
        /// </summary>
        /// <returns></returns>
        public bool closeUartOfModbus()
        {
            // Leaves the timer running; scanModbusSlaveDevice returns early on each tick while the
            // port is closed.
            this.myUartFy.Close();
            return true;
        }


        /// <summary>
        /// 打开com口。
        /// </summary>
        /// <returns></returns>
        public bool openUartOfModbus()
        {
            //检测是否有mComNum 这个串口存在。
            bool isexist = false;
            int i;
            // The name must match a listed port exactly and case-sensitively, so "com1" fails
            // against "COM1". A null name also yields E00 here.
            string[] ports = SerialPort.GetPortNames();
            for (i = 0; i < ports.Length; i++)
            {
                if (ports[i].Equals(this.mComNum))
                {
                    isexist = true;
                    break;
                }
            }
            if (!isexist)
            {
                ModbusRTU_EventCallback?.Invoke("E00",null);
                return false;
            }
            //开始建立串口操作
            this.openCom();
            return true;
        }



        /// <summary>
        /// 打开com口。
        /// </summary>
        private void openCom()
        {
            if (this.myUartFy.IsOpen == true)
            {
            }
            else
            {
                if (this.mComNum == null)
                {
                    ModbusRTU_EventCallback?.Invoke("E01", null);
                    return;
                }
                else
                {

                    this.myUartFy.PortName = this.mComNum;
                    try
                    {
                        // An out-of-range baud rate or data length throws here. Like a failing
                        // Open, it is reported as E00 by the catch below.
                        this.myUartFy.BaudRate = mBaud;
                        this.myUartFy.DataBits = mDataLen;
                        // Accepted strings are exactly "1", "1.5" and "2". Anything else raises
                        // E02 and returns with the port still closed.
                        switch (mStopLen)
                        {
                            case "1":
                                this.myUartFy.StopBits = StopBits.One;
                                break;
                            case "1.5":
                                this.myUartFy.StopBits = StopBits.OnePointFive;
                                break;
                            case "2":
                                this.myUartFy.StopBits = StopBits.Two;
                                break;
                            default:
                                ModbusRTU_EventCallback?.Invoke("E02", null);
                                return;
                        }
                        // Parity must be exactly "None", "Odd" or "Even", with that casing.
                        // Otherwise E03 is raised and the port stays closed.
                        switch (mChkLen)
                        {
                            case "None":
                                this.myUartFy.Parity = Parity.None;
                                break;
                            case "Odd":
                                this.myUartFy.Parity = Parity.Odd;
                                break;
                            case "Even":
                                this.myUartFy.Parity = Parity.Even;
                                break;
                            default:
                                ModbusRTU_EventCallback?.Invoke("E03", null);
                                return;
                        }
                        //正常情况下。
                        this.myUartFy.Open();
                        ModbusRTU_EventCallback?.Invoke("Y00", null);
                        return;

                    }
                    catch (Exception)
                    {
                        //打开串口时出现非法的值问题
                        ModbusRTU_EventCallback?.Invoke("E00", null);
                        return;

                    }

                }
            }

        }
        #region Valid_Functions 关闭  或者启动 modbus工作
        /// <summary>
        /// 启动 modbus读写工作
        /// </summary>
        public void startModbusWork()
        {
            // A second call while running does nothing. After stopModbusWork, calling again builds
            // a fresh timer through initTimer.
            if (this.sStartModbusWork == false)
            {
                this.sStartModbusWork = true;
                this.initTimer();
            }
            return;
        }

        /// <summary>
        /// 关闭 modbus读写工作
        /// </summary>
        public void stopModbusWork()
        {
            // With the flag cleared, any tick that starts later returns at the first check in
            // scanModbusSlaveDevice.
            this.sStartModbusWork = false;
            if (this.vTimer != null)
                this.vTimer.Enabled = false;
            return;
        }
        #endregion

        #endregion


        #region sendMsg_Function 发送数据函数
        /// <summary>
        /// 对外函数按照modbus协议组包并发送数据。
        /// </summary>
        /// <param name="slaveAddr"></param>
        /// <param name="cmdTe"></param>
        /// <param name="addrTe"></param>
        /// <param name="lenTe"></param>
        /// <param name="msgBuf"></param>
        /// <param name="msgLen"></param>
        /// <returns></returns>
        /// 
        public bool sendModbusMsg(int slaveAddr, int cmdTe, int addrTe, int lenTe, byte[] msgBuf, int msgLen)
        {            
            // A closed port raises no event; the caller only gets false.
            if (!myUartFy.IsOpen)
            {
                return false;
            }
            // msgDecode accepts replies only from this address. The scan restarts at step 0 of the
            // first node. sHandCmd pauses polling until msgDecode sees a write reply (0x05, 0x06,
            // 0x0F, 0x10) or 200 ticks pass.
            this.sTempSlaveAddr = slaveAddr;
            sScanWaitTime = 0;
            sHandCmd = true;
            sScanStep = 0;
            sScanWhich = 0;  

            //modbus协议打包数据
            System.Threading.Thread.Sleep(100);
            // This runs after a 100 ms sleep on the caller's thread. A poll reply arriving during
            // that sleep is judged against the new address and reported as AE0 if it came from
            // another slave.
            Modbus_Pro xModbus_Pro = new Modbus_Pro((byte)slaveAddr, 0);
            // How msgBuf and msgLen are read depends on cmdTe. 0x05 and 0x06 need msgLen 1 with
            // two value bytes, and 0x0F takes msgLen as the byte count. 0x10 takes it as a
            // register count and copies twice that many bytes.
            byte[] PackageMsg = xModbus_Pro.makeModbusRtu_Packaget(cmdTe, addrTe, lenTe, msgBuf, msgLen);
            //串口数写入
            myUartFy.Write(PackageMsg, 0, PackageMsg.Length);

            debug_LogMy(PackageMsg, PackageMsg.Length, "发送命令=");

            // F00 means the bytes were handed to the port, not that the slave answered.
            ModbusRTU_EventCallback?.Invoke("F00", null);

            return true;
        }


        #endregion


        #region Recv_Decode_Functions 串口异步接受函数 解码函数
        /// <summary>
        /// Runs on the serial receive thread. Any exception, including a read timeout while waiting
        /// for the rest of a reply, is swallowed, and the bytes read so far are dropped.
        /// </summary>
        private void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (this.myUartFy.IsOpen)
            {
                try
                {
                    byte[] readBuffer = new byte[1024];

                    // The first Read returns whatever is waiting. If 01 03 04 arrives, replyLength
                    // gives 4 + 5 = 9, so the loop below reads 6 more bytes before the reply is
                    // handled.
                    int n = myUartFy.Read(readBuffer, 0, readBuffer.Length);
                    // A reply can arrive in several batches: read on until it is whole.
                    while (n < replyLength(readBuffer, n))
                        n += myUartFy.Read(readBuffer, n, replyLength(readBuffer, n) - n);

                    if (n > 0)
                    {

                        // The copy holds exactly the n bytes read; msgDecode takes the CRC from
                        // its last two. Clearing sScanDelayTime next makes the following poll wait
                        // a full sScanTimeThr ticks after this reply.
                        byte[] rebutInbyte = new byte[n];
                        Array.Copy(readBuffer, 0, rebutInbyte, 0, n);
                        //代理收到数据外加原始数据。
                        //发送模式，包含读取数据到了。
                        sScanDelayTime = 0;
                        //发送接受数据函数.若是要有读取事件，则需要做如下定义。
                        ModbusRTU_EventCallback?.Invoke("M00", rebutInbyte);
                        //打印收到的数据。
                        debug_LogMy(rebutInbyte, n, "接收数据=");
                        //你可以在客户端不使用此函数，进行自定义的解码函数实现。
                        this.msgDecode(rebutInbyte);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The length of a whole reply: 5 bytes for an exception, 5 plus the byte count for a read
        /// (0x01 to 0x04, 0x42), 8 for a write. Below 3 bytes, the first 3 are read first.
        /// </summary>
        private static int replyLength(byte[] msgByte, int n)
        {
            // Under 3 bytes, neither the function code nor the byte count is known yet. The caller
            // therefore reads up to 3 and asks again.
            if (n < 3)
                return 3;
            // Codes 0x81 and above mark an exception reply: address, code, exception code and two
            // CRC bytes, as in 01 83 02 plus CRC.
            if (msgByte[1] > 0x80)
                return 5;
            // Read replies carry a byte count at index 2, so 01 03 04 gives 9 (address, code,
            // count, 4 data, 2 CRC). Any other code, including 0x41 and 0x43, is taken as an
            // 8-byte echo.
            if (msgByte[1] <= 0x04 || msgByte[1] == 0x42)
                return msgByte[2] + 5;
            return 8;
        }
        #endregion


        /// <summary>
        /// Checks run in order: the sender address against sTempSlaveAddr, which each poll and
        /// sendModbusMsg set; then the exception code; then the CRC. An exception reply is
        /// therefore reported without a CRC check.
        /// </summary>
        private void msgDecode(byte[] msgByte)
        {
            // Replies are matched against the slave last written to. Late bytes from an earlier
            // slave are reported as AE0.
            if (msgByte[0] != this.sTempSlaveAddr )
            {
                //别人的信息，不管
                ModbusRTU_DecodeCallback?.Invoke("AE0", msgByte);
                return;
            }
            else if (msgByte[1] > 0x80)
            {
                ModbusRTU_DecodeCallback?.Invoke("PE0", msgByte);
                return;
            }
            else
            {
                //计算CRC 16
                int mySum = MY_DataChange.CRCCalc(msgByte, msgByte.Length - 2);
                // The received CRC sits low byte first in the last two bytes, so a frame ending 84
                // 0A gives 0x0A84.
                int yourSum;
                yourSum = msgByte[msgByte.Length - 1];
                yourSum <<= 8;
                yourSum += msgByte[msgByte.Length - 2];
                if (mySum == yourSum)
                {
                    // Read replies (0x01 to 0x04) are only reported; the write cases below also
                    // hand the bus back to the scan.
                    switch (msgByte[1])
                    {
                        case 0x01:
                            ModbusRTU_DecodeCallback?.Invoke("D01", msgByte);
                            break;
                        case 0x02:
                            ModbusRTU_DecodeCallback?.Invoke("D02", msgByte);
                            break;
                        case 0x03:
                            ModbusRTU_DecodeCallback?.Invoke("D03", msgByte);
                            break;
                        case 0x04:
                            ModbusRTU_DecodeCallback?.Invoke("D04", msgByte);
                            break;
                        case 0x05:
                            ModbusRTU_DecodeCallback?.Invoke("D05", msgByte);
                            // One below the threshold makes the next tick send at once: with
                            // sScanTimeThr 5 this sets 4, and the tick raises it to 5 and polls.
                            // Coil writes (0x05, 0x0F) restart at the coil read of the first node.
                            sScanDelayTime = this.sScanTimeThr - 1;
                            sScanStep = 0;
                            sScanWhich = 0;
                            this.sHandCmd = false;//表示轮训更加有优先权
                            break;
                        case 0x06:
                            ModbusRTU_DecodeCallback?.Invoke("D06", msgByte);
                            sScanDelayTime = this.sScanTimeThr - 1;
                            // Register writes (0x06, 0x10) restart at step 2, the holding register
                            // read, skipping the coils and discrete inputs of the first node.
                            sScanStep = 2;
                            sScanWhich = 0;
                            this.sHandCmd = false;//表示轮训更加有优先权
                            break;
                        case 0x0F:
                            ModbusRTU_DecodeCallback?.Invoke("D0F", msgByte);
                            sScanDelayTime = this.sScanTimeThr - 1;
                            sScanStep = 0;
                            sScanWhich = 0;
                            this.sHandCmd = false;//表示轮训更加有优先权
                            break;
                        case 0x10:
                            ModbusRTU_DecodeCallback?.Invoke("D10", msgByte);
                            sScanDelayTime = this.sScanTimeThr - 1;
                            sScanStep = 2;
                            sScanWhich = 0;
                            this.sHandCmd = false;//表示轮训更加有优先权
                            break;
                        default:
                            // Other codes, such as 0x42, leave sHandCmd as it is. After a manual
                            // command of that kind, polling waits for the 200-tick limit.
                            ModbusRTU_DecodeCallback?.Invoke("D00", msgByte);
                            break;
                    }
                    return;
                }
                else
                {
                    ModbusRTU_DecodeCallback?.Invoke("CE0", msgByte);
                    return;
                }
            }

        }







        /// <summary>
        /// 初始化modbus主循环线程
        /// </summary>

        private void initTimer()
        {
            // Elapsed is raised on a thread-pool thread every 20 ms. This tick is the unit of
            // sScanTimeThr and of the 200-tick wait.
            vTimer = new System.Timers.Timer(20);
            // 挂载事件处理程序
            vTimer.Elapsed += new ElapsedEventHandler(myTime20ms_Task);
            // 自动设定下一个间隔的开始时间
            vTimer.AutoReset = true;
            //启动定时器
            vTimer.Enabled = true;

        }

        /// <summary>
        /// 定时事件处理执行
        /// </summary>
        /// <param name="source">事件来源</param>
        /// <param name="e">参数</param>
        private void myTime20ms_Task(object source, ElapsedEventArgs e)
        {
            this.scanModbusSlaveDevice();
        }

        /// <summary>
        /// 用作循环读取外设数据，对于主机的话，如果有外设插入的话则启动循环读取的任务。
        /// </summary>
        private void scanModbusSlaveDevice()
        {
            // Guards run in order: work flag, open port, pending manual command, empty list. Only
            // after these does the divider count, so ticks spent waiting do not advance it.
            if (this.sStartModbusWork == false)
                return;
            if(!myUartFy.IsOpen)
            {
                return;
            }
            if (sHandCmd == true)
            {
                // 200 ticks of 20 ms is about 4 s; after that, polling resumes whether or not the
                // slave answered.
                sScanWaitTime++;
                //外设如果没有给返回结果时，程序能够继续的退出策略
                if(sScanWaitTime>200)
                {
                    sHandCmd = false;
                }
                //等待上次命令的返回结果，当获得返回结果时候改变此值
                return;
            }
            //没有可处理节点是个退出。
            if (mListDeviceNode == null || mListDeviceNode.Count < 1) return;


            //若目前定位第几个已超过列表允许范围，则定位到第0个。 
	        if(sScanWhich>= mListDeviceNode.Count)
                sScanWhich = 0;

            //延时时间到了就会继续向下执行，是个分频器。
            sScanDelayTime++;
            // With sScanTimeThr 2, one request goes out every second tick, about every 40 ms.
            if (sScanDelayTime < this.sScanTimeThr)//大约20ms周期
            {
                return;
            }
            //重新设置值为0.
            sScanDelayTime = 0;//重新恢复延时时间。

		    //步骤选择，比如 
	        switch(sScanStep)
	        {
	            //是否是输出线圈的问题.
	            case 0:
                    // Each step advances sScanStep before deciding, and goto case moves on within
                    // the same tick when a count is 0. A node with only input registers is
                    // therefore read on its first turn.
                    sScanStep++;
                    if (mListDeviceNode[sScanWhich].xCoilLen == 0)
                      goto case 1;

                    //读取外设状态，以防对方在操作变更。
			        sTempSlaveAddr = mListDeviceNode[sScanWhich].xSlaveAddr;
			        
			        // Every read starts at register address 0 and asks for the node's full count.
			        // sTempSlaveAddr was just set, so msgDecode matches the reply.
			        Modbus_Pro ModbusOfLocal1 = new Modbus_Pro(  (byte)mListDeviceNode[sScanWhich].xSlaveAddr , 0);
			        byte[]Package1 = ModbusOfLocal1.makeModbusRtu_Packaget(
				    								1, 
				    								0, 
				    								mListDeviceNode[sScanWhich].xCoilLen,
				    								null,0);
			        //串口数写入
                    myUartFy.Write(Package1, 0, Package1.Length);

                    debug_LogMy(Package1, Package1.Length, "发送命令=");
                    // Only one request goes out per tick that passes the divider, and the next
                    // step does not wait for this reply.
                    return;

	            case 1:
                    sScanStep++;
			        if(mListDeviceNode[sScanWhich].xDiscLen == 0)
                      goto case 2;

			        sTempSlaveAddr = mListDeviceNode[sScanWhich].xSlaveAddr;

			        Modbus_Pro ModbusOfLocal2 = new Modbus_Pro(  (byte)mListDeviceNode[sScanWhich].xSlaveAddr , 0);
			        byte[]Package2 = ModbusOfLocal2.makeModbusRtu_Packaget(
				    								2, 
				    								0, 
				    								mListDeviceNode[sScanWhich].xDiscLen,
				    								null,0);
			        //串口数写入
                    myUartFy.Write(Package2, 0, Package2.Length);
                    debug_LogMy(Package2, Package2.Length, "发送命令=");
                        return;
			       
	            case 2:
                    sScanStep++;
			        if(mListDeviceNode[sScanWhich].xHoldingRegLen==0)
                    goto case 3;

                //轮训频率20ms*x次数
                sTempSlaveAddr = mListDeviceNode[sScanWhich].xSlaveAddr;

                Modbus_Pro ModbusOfLocal3 = new Modbus_Pro((byte)mListDeviceNode[sScanWhich].xSlaveAddr, 0);
                byte[] Package3 = ModbusOfLocal3.makeModbusRtu_Packaget(
                                                    3,
                                                    0,
                                                    mListDeviceNode[sScanWhich].xHoldingRegLen,
                                                    null, 0);
                //串口数写入
                myUartFy.Write(Package3, 0, Package3.Length);
                debug_LogMy(Package3, Package3.Length, "发送命令=");
                return;
	            case 3:
                    sScanStep++;
			        // Step 3 ends a node: with or without an input register read, sScanStep
			        // returns to 0 and sScanWhich moves on. The wrap check sends sScanWhich back
			        // to 0 after the last node. A node with all counts 0 sends nothing and passes
			        // in one tick.
			        if(mListDeviceNode[sScanWhich].xInputRegLen==0)
                    {
                    sScanStep=0;
                    sScanWhich++;
                    return;
                    }
                sTempSlaveAddr = mListDeviceNode[sScanWhich].xSlaveAddr;

                Modbus_Pro ModbusOfLocal4 = new Modbus_Pro((byte)mListDeviceNode[sScanWhich].xSlaveAddr, 0);
                byte[] Package4 = ModbusOfLocal4.makeModbusRtu_Packaget(
                                                    4,
                                                    0,
                                                    mListDeviceNode[sScanWhich].xInputRegLen,
                                                    null, 0);
                //串口数写入
                myUartFy.Write(Package4, 0, Package4.Length);

               debug_LogMy(Package4, Package4.Length, "发送命令=");
                sScanStep = 0;
                sScanWhich++;
			return;
			    default:
				    
			    break;

	        }

            sScanWhich = 0;
        }

        /// <summary>
        /// 将原始的码打印到控制台。
        /// </summary>
        /// <param name="mgs"></param>
        /// <param name="len"></param>
        /// <param name="head"></param>
        private void debug_LogMy(byte[] mgs, int len, string head)
        {
            // Writes on whichever thread called it, so lines from sending and receiving can
            // interleave.
            Console.WriteLine(head + MY_DataChange.byteArray_String(mgs, len ));
        }

    }
}
