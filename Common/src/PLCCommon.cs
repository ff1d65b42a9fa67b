/*
 * Gives the rest of the program one way to open, read and write PLCs of several makes through
 * HslCommunication's NetworkDeviceBase. PLCCommon.InitPlc picks the concrete client from a type
 * name and returns a NetworkDeviceBaseEx. That wrapper keeps the link state in ConnectStatus and
 * reconnects on a background task whenever the state turns false. Its read and write methods run
 * only while connected, delegate to PLCCommon's extension methods, and hand every library result
 * to SetPlcObjResult so that a negative error code marks the link as down. The string-typed
 * PLCRead and PLCWrite choose a data type by name and apply a scale factor, and the Convert
 * helpers do the scaling on the write side.
 */
using System;
using HslCommunication;
using HslCommunication.Core.Net;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Beckhoff;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Siemens;


namespace Common
{
    /// <summary>
    /// 连接对象
    /// </summary>
    public class NetworkDeviceBaseEx
    {
        /// <summary>
        /// Current reconnect task, or null once a loop has exited. It is read and replaced only
        /// under ConnectLock, both by ConnectServer and by the task's own exit path.
        /// </summary>
        private System.Threading.Tasks.Task TaskConnect;
        /// <summary>
        /// Starts false. Nothing connects until ConnectServer runs, which InitPlc does right after
        /// building the client.
        /// </summary>
        private bool ConnectStatusValue;
        private readonly object ConnectLock = new object();


        /// <summary>
        /// 连接对象
        /// </summary>
        public NetworkDeviceBase Obj { get; set; }


        /// <summary>
        /// 连接状态发生改变
        /// </summary>
        public event Action<bool> StateEvent;

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool ConnectStatus
        {
            get => ConnectStatusValue;
            set
            {
                // StateEvent fires on every assignment, changed or not. On false, the reconnect is
                // requested first, so handlers run after the background loop has been started or
                // found already running.
                ConnectStatusValue = value;
                if (!value)
                {
                    ConnectServer();
                }
                StateEvent?.Invoke(ConnectStatusValue);
            }
        }

        /// <summary>
        /// 连接服务器
        /// </summary>
        public void ConnectServer()
        {
            lock (ConnectLock)
            {
                // Either the first call, or the previous loop cleared the field on exit: start a
                // new loop.
                if (TaskConnect == null)
                {
                    TaskConnect = new System.Threading.Tasks.Task(ConnectServerAsync);
                    TaskConnect.Start();
                }
                else
                {
                    // A task that exists and is still running already retries, so nothing is
                    // started. One that finished or faulted is replaced.
                    if (TaskConnect.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || TaskConnect.Status == System.Threading.Tasks.TaskStatus.Faulted)
                    {
                        TaskConnect = new System.Threading.Tasks.Task(ConnectServerAsync);
                        TaskConnect.Start();
                    }
                }
            }

        }

        // TCP连接
        private void ConnectServerAsync()
        {
            // Ends when an attempt succeeds or the owner sets IsDispose. Each attempt waits up to
            // Obj's ConnectTimeOut (10000 ms when built by InitPlc) and is followed by a
            // one-second pause, even after success.
            while (!ConnectStatus && !IsDispose)
            {
                var result = Obj.ConnectServer();
                // Assigning false re-enters ConnectServer, which finds this task still running and
                // returns. Assigning true ends the loop after the pause.
                ConnectStatus = result.IsSuccess;
                System.Threading.Thread.Sleep(1000);
            }
            // 本任务结束前又断开时，ConnectServer 看到的仍是运行中的任务，这里再检查一次
            lock (ConnectLock)
            {
                // Clearing the field lets a later ConnectServer start a fresh loop whatever final
                // status this task ends with.
                TaskConnect = null;
            }
            if (!ConnectStatus && !IsDispose)
            {
                ConnectServer();
            }
        }


        /// <summary>
        /// 导出写入类type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="addr">目标地址</param>
        /// <param name="value">写入数据</param>
        /// <returns></returns>
        public OperateResult PLCWrite<T>(string addr, T value)
        {
            // Nothing is sent while disconnected. The failed result carries IsSuccess false
            // because ConnectStatus is false at that point.
            if (ConnectStatus)
            {
                var result = PLCCommon.PLCWrite(Obj, addr, value);
                // A negative ErrorCode in the result marks the link down and starts the reconnect
                // loop.
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                return new OperateResult() { IsSuccess = ConnectStatus, Message = "PLC未连接" };
            }
        }
        /// <summary>
        /// String-typed write. type names the PLC data type, change is the scale factor described
        /// at PLCCommon.PLCWrite, and result receives the message of the outcome, on success as
        /// well.
        /// </summary>
        public bool PLCWrite(string type, string addr, int change, string value, out string result)
        {
            if (ConnectStatus)
            {
                // SetPlcObjResult is passed as the callback, so the static method reports each
                // library result back here for the disconnect check.
                var isSuccess = PLCCommon.PLCWrite(Obj, addr, type, change, value, out result, SetPlcObjResult);
                return isSuccess;
            }
            else
            {
                result = "PLC未连接";
                return false;
            }
        }



        /// <summary>
        /// 泛型读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="addr">读取地址</param>
        /// <param name="length">字符串读取的长度</param>
        /// <returns></returns>
        public OperateResult<T> PLCRead<T>(string addr, ushort length = 1)
        {
            if (ConnectStatus)
            {
                // length matters only when T is string; numeric and bool reads fetch one value.
                var result = PLCCommon.PLCRead<T>(Obj, addr, length);
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                return new OperateResult<T>() { IsSuccess = ConnectStatus, Message = "PLC未连接" };
            }
        }
        /// <summary>
        /// String-typed read. On success, result holds the value (a number, a bool, or a string
        /// when digit rounding applies); on failure it holds an error message.
        /// </summary>
        public bool PLCRead(string addr, string type, out object result, int change = 0, int digit = 0)
        {
            if (ConnectStatus)
            {
                var isSuccess = PLCCommon.PLCRead(Obj, addr, type, out result, change, digit, SetPlcObjResult);
                return isSuccess;
            }
            else
            {
                // The out value is error text here, so callers must check the return value before
                // treating result as data.
                result = "PLC未连接";
                return false;
            }
        }

        /// <summary>
        /// 验证是否读取成功
        /// </summary>
        /// <param name="result"></param>
        public void SetPlcObjResult(OperateResult result)
        {
            // Results with ErrorCode zero or positive leave ConnectStatus unchanged, whatever
            // their IsSuccess.
            if (result.ErrorCode < 0)
            {
                // Assigns the result's own IsSuccess. For a failed operation this is false, which
                // triggers the reconnect loop and raises StateEvent.
                ConnectStatus = result.IsSuccess;
            }
        }

        /// <summary>
        /// Checked by the reconnect loop before each attempt and again at its exit. Setting it true
        /// stops retrying after the current attempt and pause.
        /// </summary>
        public bool IsDispose = false;
    }

    /// <summary>
    /// Result shape returned by ModbusTcpNetEx: success flag, message and error code. The defaults
    /// below stay in place until a caller overwrites them.
    /// </summary>
    public class HslOperateResult
    {

        //
        // 摘要:
        //     是否成功
        public bool IsSuccess { get; set; }

        //
        // 摘要:
        //     消息文本
        public string Message { get; set; } = StringResources.Language.UnknownError;

        //
        // 摘要:
        //     错误码
        public int ErrorCode { get; set; } = 10000;

        //
        // 摘要:
        //     创建一个默认的无参构造函数
        public HslOperateResult()
        {
        }

        //
        // 摘要:
        //     使用指定的错误消息实例化一个对象
        public HslOperateResult(string msg)
        {
            // IsSuccess keeps its default false and ErrorCode stays 10000.
            Message = msg;
        }

        //
        // 摘要:
        //     使用错误代码以及错误消息来实例化对象
        public HslOperateResult(int err, string msg)
        {
            ErrorCode = err;
            Message = msg;
        }
    }





    /// <summary>
    /// PLC静态类
    /// </summary>
    public static class PLCCommon
    {

        /// <summary>
        /// 初始化连接对象
        /// </summary>
        /// <param name="plcType"></param>
        /// <param name="plcAddr"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static NetworkDeviceBaseEx InitPlc(string plcType, string plcAddr, int port)
        {
            // Created before the try, so a failure still returns a wrapper. If the exception comes
            // before a client is assigned, Obj stays null.
            var plc = new NetworkDeviceBaseEx();
            try
            {
                // plcType is compared with PlcType member names and must match that spelling
                // exactly. A name with no branch leaves Obj null; reading ConnectTimeOut below
                // then throws NullReferenceException, and the catch logs it and returns the
                // wrapper with no client.
                if (plcType == PlcType.三菱.ToString())
                {
                    plc.Obj = new MelsecMcNet(plcAddr, port);
                }
                else if (plcType == PlcType.欧姆龙.ToString())
                {
                    plc.Obj = new OmronFinsNet(plcAddr, port);
                }
                else if (plcType == PlcType.欧姆龙CIP.ToString())
                {
                    plc.Obj = new OmronCipNet(plcAddr, port);
                }
                else if (plcType == PlcType.西门子S1200.ToString())
                {
                    // Siemens clients take the model and address in the constructor. The port is
                    // set afterwards through Port, and the same pattern repeats for each Siemens
                    // model.
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S1200, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.西门子S1500.ToString())
                {
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S1500, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.西门子S200.ToString())
                {
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S200, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.西门子S200Smart.ToString())
                {
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S200Smart, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.西门子S300.ToString())
                {
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S300, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.西门子S400.ToString())
                {
                    plc.Obj = new SiemensS7Net(SiemensPLCS.S400, plcAddr) { Port = port };
                }
                else if (plcType == PlcType.AB.ToString())
                {
                    //默认44818
                    plc.Obj = new AllenBradleyNet(plcAddr, 44818) { Port = port };
                }
                else if (plcType == PlcType.倍福.ToString())
                {
                    // The port is given to the constructor and assigned again by the initializer,
                    // which runs after the constructor, so the passed port is what remains.
                    plc.Obj = new BeckhoffAdsNet(plcAddr, port) { Port = port };
                }

                // Every attempt made by the background reconnect loop uses this 10-second timeout.
                plc.Obj.ConnectTimeOut = 10000;//连接超时时间
                // Returns without waiting. The connect runs on a background task, so ConnectStatus
                // may still be false when the caller receives the wrapper; StateEvent reports each
                // attempt's outcome.
                plc.ConnectServer();

                return plc;
            }

            catch (Exception ex)
            {
                // The exception is only logged. The caller gets the partly built wrapper and must
                // check Obj and ConnectStatus itself.
                Log.LogHelper.LogMsg(ex.Message);
                return plc;
            }

        }


        /// <summary>
        /// 泛型写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="plcObj"></param>
        /// <param name="addr"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static OperateResult PLCWrite<T>(this NetworkDeviceBase plcObj, string addr, T value)
        {
            // If T matches none of the supported types below, this fresh object is returned
            // without any write taking place.
            OperateResult result = new OperateResult();
            if (plcObj == null)
            {
                result.Message = "PLC连接对象为空";
                result.IsSuccess = false;
                return result;
            }
            if (String.IsNullOrWhiteSpace(addr))
            {
                result.Message = "写入地址为空";
                result.IsSuccess = false;
                return result;
            }
            // A value whose text is empty or whitespace, such as an empty string, is rejected
            // before any write.
            if (String.IsNullOrWhiteSpace(value.ToString()))
            {
                result.Message = "写入数据为空";
                result.IsSuccess = false;
                return result;
            }


            // T cannot select a Write overload at compile time, so each branch turns value into
            // text and parses it back as the concrete type. For example, T int with value 42 ends
            // up calling Write(addr, 42) with an int.
            if (typeof(T) == typeof(short))
                result = plcObj.Write(addr, short.Parse(value.ToString()));

            else if (typeof(T) == typeof(int))
                result = plcObj.Write(addr, int.Parse(value.ToString()));
            else if (typeof(T) == typeof(long))
                result = plcObj.Write(addr, long.Parse(value.ToString()));
            else if (typeof(T) == typeof(ushort))
                result = plcObj.Write(addr, ushort.Parse(value.ToString()));
            else if (typeof(T) == typeof(uint))
                result = plcObj.Write(addr, uint.Parse(value.ToString()));
            else if (typeof(T) == typeof(ulong))
                result = plcObj.Write(addr, ulong.Parse(value.ToString()));
            else if (typeof(T) == typeof(float))
                result = plcObj.Write(addr, float.Parse(value.ToString()));
            else if (typeof(T) == typeof(double))
                result = plcObj.Write(addr, double.Parse(value.ToString()));
            else if (typeof(T) == typeof(bool))
                result = plcObj.Write(addr, bool.Parse(value.ToString()));
            else if (typeof(T) == typeof(string))
                result = plcObj.Write(addr, value.ToString());

            return result;
        }




        /// <summary>
        /// PLC泛型读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="plcObj">连接实例</param>
        /// <param name="addr">读取起始地址</param>
        /// <param name="length">字符串读取的长度</param>
        /// <returns></returns>
        public static OperateResult<T> PLCRead<T>(this NetworkDeviceBase plcObj, string addr, ushort length = 1)
        {
            // If T matches no branch below, this empty result is returned unchanged.
            OperateResult<T> result = new OperateResult<T>();

            try
            {
                if (plcObj == null)
                {
                    result.IsSuccess = false;
                    result.Message = "PLC对象为空";
                    return result;
                }

                if (String.IsNullOrWhiteSpace(addr))
                {
                    result.IsSuccess = false;
                    result.Message = "读取地址为空";
                    return result;
                }



                // For the branch taken, the client's result already has type OperateResult<T>.
                // Convert.ChangeType therefore hands back the same object, serving as a runtime
                // cast from the concrete result to the generic one.
                if (typeof(T) == typeof(short))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadInt16(addr), typeof(OperateResult<T>));

                else if (typeof(T) == typeof(int))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadInt32(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(long))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadInt64(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(ushort))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadUInt16(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(uint))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadUInt32(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(ulong))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadUInt64(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(float))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadFloat(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(double))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadDouble(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(bool))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadBool(addr), typeof(OperateResult<T>));
                else if (typeof(T) == typeof(string))
                    result = (OperateResult<T>)Convert.ChangeType(plcObj.ReadString(addr, length), typeof(OperateResult<T>));

                return result;
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading becomes a failed result carrying the
                // exception text, so callers never see it thrown.
                result.IsSuccess = false;
                result.Message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="plcObj">读取实例</param>
        /// <param name="addr">地址</param>
        /// <param name="type">读取类型</param>
        /// <param name="result">读取结果</param>
        /// <param name="change">倍率</param>
        /// <param name="digit">保留位数</param>
        /// <param name="checkResult">检查读取结果（判断是否断线）</param>
        /// <returns></returns>
        public static bool PLCRead(this NetworkDeviceBase plcObj, string addr, string type, out object result, int change, int digit, Action<OperateResult> checkResult = null)
        {
            // ff is the divisor applied to numeric reads. A positive change is used as is, a
            // negative one becomes its reciprocal magnitude, and zero disables scaling. With
            // change 10, a raw 1234 reads as 123.4; with change -10, ff is 0.1, so 1234 reads as
            // 12340.
            float ff = change;
            if (change < 0)
            {
                ff = -1f / change;
            }
            // Remains the result, with false returned, when type is null or not one of the names
            // below (int64, for example).
            result = "PLC读取异常";
            // Matching is case-insensitive. A null type matches no case and falls through to
            // return false.
            switch (type?.ToLower())
            {
                case "string":

                    // String reads ignore change and digit and use the default length of 1.
                    var oRstring = plcObj.PLCRead<string>(addr);
                    // The callback sees each result before it is inspected, so the owner's
                    // disconnect check also runs on failures.
                    checkResult?.Invoke(oRstring);
                    if (oRstring.IsSuccess)
                    {
                        result = oRstring.Content;
                        return true;
                    }
                    else
                    {
                        result = oRstring.Message;
                    }
                    break;
                case "uint16":
                    var oRUInt16 = plcObj.PLCRead<ushort>(addr);
                    checkResult?.Invoke(oRUInt16);
                    if (oRUInt16.IsSuccess)
                    {
                        result = oRUInt16.Content;
                        // Scaling turns the boxed integer into a float. With ff 0 (change 0), the
                        // raw ushort is returned as is.
                        if (ff > 0)
                        {
                            result = result.ToFloat(0) / ff;
                        }

                        if (digit > 0)
                        {
                            // Rounding replaces the number with its text. Raw 1234 with change 10
                            // and digit 1 gives "123.4", so callers receive a number or a string
                            // depending on digit.
                            result = Math.Round(result.ToFloat(), digit).ToString();
                        }

                        return true;
                    }
                    else
                    {
                        result = oRUInt16.Message;
                    }

                    break;
                case "int16":
                    var oRInt16 = plcObj.PLCRead<short>(addr);
                    checkResult?.Invoke(oRInt16);
                    if (oRInt16.IsSuccess)
                    {
                        result = oRInt16.Content;
                        if (ff > 0)
                        {
                            // Same scaling as uint16. With change -2, ff is 0.5, so a raw -50
                            // reads as -100.
                            result = result.ToFloat(0) / ff;
                        }

                        if (digit > 0)
                        {
                            result = Math.Round(result.ToFloat(), digit).ToString();
                        }
                        return true;
                    }
                    else
                    {
                        result = oRInt16.Message;
                    }
                    break;
                case "int32":
                    var oRInt32 = plcObj.PLCRead<int>(addr);
                    checkResult?.Invoke(oRInt32);
                    if (oRInt32.IsSuccess)
                    {
                        result = oRInt32.Content;
                        if (ff > 0)
                        {
                            // Int32 values go through float too, so the same divisor and rounding
                            // rules apply.
                            result = result.ToFloat(0) / ff;
                        }
                        if (digit > 0)
                        {
                            result = Math.Round(result.ToFloat(), digit).ToString();
                        }
                        return true;
                    }
                    else
                    {
                        result = oRInt32.Message;
                    }
                    break;
                case "float":
                    var oRFloat = plcObj.PLCRead<float>(addr);
                    checkResult?.Invoke(oRFloat);
                    if (oRFloat.IsSuccess)
                    {
                        result = oRFloat.Content;
                        if (ff > 0)
                        {
                            // Floats are divided again by ff. With change 0 the value passes
                            // through unscaled.
                            result = result.ToFloat(0) / ff;
                        }

                        if (digit > 0)
                        {
                            result = Math.Round(result.ToFloat(), digit).ToString();
                        }
                        return true;
                    }
                    else
                    {
                        result = oRFloat.Message;
                    }
                    break;
                case "double":
                    var oRDouble = plcObj.PLCRead<double>(addr);
                    checkResult?.Invoke(oRDouble);
                    if (oRDouble.IsSuccess)
                    {
                        result = oRDouble.Content;
                        if (ff > 0)
                        {
                            // Doubles are scaled and rounded as doubles rather than floats.
                            result = result.ToDouble(0) / ff;
                        }
                        if (digit > 0)
                        {
                            result = Math.Round(result.ToDouble(), digit).ToString();
                        }
                        return true;
                    }
                    else
                    {
                        result = oRDouble.Message;
                    }
                    break;
                case "bool":
                    var oRBool = plcObj.PLCRead<bool>(addr);
                    checkResult?.Invoke(oRBool);
                    if (oRBool.IsSuccess)
                    {
                        // For bool, change -1 inverts the bit that was read; any other change, and
                        // digit, have no effect.
                        if (change == -1)
                        {
                            result = !oRBool.Content;
                        }
                        else
                        {
                            result = oRBool.Content;
                        }
                        return true;
                    }
                    else
                    {
                        result = oRBool.Message;
                    }
                    break;

            }

            return false;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="plcObj"></param>
        /// <param name="addr">地址</param>
        /// <param name="type">类型</param>
        /// <param name="value">写入值</param>
        /// <param name="checkResult">检查写入结果（判断是否断线）</param>
        /// <returns></returns>
        public static bool PLCWrite(this NetworkDeviceBase plcObj, string addr, string type, int change, string value, out string error, Action<OperateResult> checkResult = null)
        {
            // Same factor as the read, but here it multiplies, so a value written and later read
            // with the same change comes back unchanged. Writing "12.5" with change 10 sends 125,
            // and reading 125 with change 10 gives 12.5.
            float ff = change;
            if (change < 0)
            {
                ff = -1f / change;
            }
            // Stays the output only when type is null or unsupported. Every handled case
            // overwrites it with the library message, on success too.
            error = "PLC写入异常";
            switch (type?.ToLower())
            {
                case "string":
                    // Text is written through the generic PLCWrite with T string, so change is
                    // ignored and blank text is rejected there.
                    var oRString = plcObj.PLCWrite(addr, value);
                    checkResult?.Invoke(oRString);
                    if (oRString.IsSuccess)
                    {
                        error = oRString.Message;
                        return true;
                    }
                    else
                    {
                        error = oRString.Message;
                    }
                    break;
                case "uint16":
                    // The Convert helper parses the text and multiplies by ff before the typed
                    // write. With change 0 the parsed value is sent unscaled.
                    var oRUInt16 = plcObj.PLCWrite(addr, value.ConvertUInt16(ff));
                    checkResult?.Invoke(oRUInt16);
                    if (oRUInt16.IsSuccess)
                    {
                        error = oRUInt16.Message;
                        return true;
                    }
                    else
                    {
                        error = oRUInt16.Message;
                    }

                    break;
                case "int16":
                    var oRInt16 = plcObj.PLCWrite(addr, value.ConvertInt16(ff));
                    checkResult?.Invoke(oRInt16);
                    if (oRInt16.IsSuccess)
                    {
                        error = oRInt16.Message;
                        return true;
                    }
                    else
                    {
                        error = oRInt16.Message;
                    }
                    break;
                case "int32":
                    var oRInt32 = plcObj.PLCWrite(addr, value.ConvertInt32(ff));
                    checkResult?.Invoke(oRInt32);
                    if (oRInt32.IsSuccess)
                    {
                        error = oRInt32.Message;
                        return true;
                    }
                    else
                    {
                        error = oRInt32.Message;
                    }
                    break;
                case "float":
                    var oRFloat = plcObj.PLCWrite(addr, value.ConvertFloat(ff));
                    checkResult?.Invoke(oRFloat);
                    if (oRFloat.IsSuccess)
                    {
                        error = oRFloat.Message;
                        return true;
                    }
                    else
                    {
                        error = oRFloat.Message;
                    }
                    break;
                case "double":
                    var oRDouble = plcObj.PLCWrite(addr, value.ConvertDouble(ff));
                    checkResult?.Invoke(oRDouble);
                    if (oRDouble.IsSuccess)
                    {
                        error = oRDouble.Message;
                        return true;
                    }
                    else
                    {
                        error = oRDouble.Message;
                    }
                    break;
                case "bool":
                    // change does not apply to bool writes; the text alone decides the bit.
                    var oRBool = plcObj.PLCWrite(addr, value.ToBoolean(false));
                    checkResult?.Invoke(oRBool);
                    if (oRBool.IsSuccess)
                    {
                        error = oRBool.Message;
                        return true;
                    }
                    else
                    {
                        error = oRBool.Message;
                    }
                    break;

            }
            return false;
        }

        /// <summary>
        ///     转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        public static ushort ConvertUInt16(this string value, float change)
        {
            // Zero short-circuits to 0, and change 0 means no scaling. Otherwise the product is
            // cast, which truncates toward zero: "3.7" with change 10 gives 37. The cast does not
            // clamp values outside 0 to 65535.
            var result = value.ToFloat();
            if (result == 0)
            {
                return 0;
            }
            if (change == 0)
            {
                return (ushort)result;
            }

            return (ushort)(result * change);
        }

        /// <summary>
        ///     转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        public static short ConvertInt16(this string value, float change)
        {
            // Same steps with a short cast, which also truncates toward zero: "-1.9" with change 1
            // gives -1.
            var result = value.ToFloat();
            if (result == 0)
            {
                return 0;
            }
            if (change == 0)
            {
                return (short)result;
            }

            return (short)(result * change);
        }

        /// <summary>
        ///     转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        public static int ConvertInt32(this string value, float change)
        {
            // Same steps with an int cast; the text is first parsed through ToFloat.
            var result = value.ToFloat();
            if (result == 0)
            {
                return 0;
            }
            if (change == 0)
            {
                return (int)result;
            }

            return (int)(result * change);
        }

        /// <summary>
        ///     转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        public static float ConvertFloat(this string value, float change)
        {
            // No cast: returns the parsed value, scaled when change is nonzero.
            var result = value.ToFloat();
            if (result == 0)
            {
                return 0;
            }
            if (change == 0)
            {
                return result;
            }

            return result * change;
        }

        /// <summary>
        ///     转换类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        public static double ConvertDouble(this string value, float change)
        {
            // Parses as decimal and converts the float factor to decimal, which keeps about seven
            // significant digits. A factor of 0.1f becomes exactly 0.1, so "100" with change -10
            // gives 10 exactly.
            var result = value.ToDecimal();
            if (result == 0)
            {
                return 0;
            }
            if (change == 0)
            {
                return (double)result;
            }

            return (double)(result * (decimal)change);
        }

    }
}
