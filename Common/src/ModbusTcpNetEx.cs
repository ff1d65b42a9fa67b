/*
 * Wraps a HslCommunication ModbusTcpNet client so that register reads and writes are refused while
 * the link is down, and a lost link is retried in the background. Status is the shared state.
 * Setting it to false calls ConnectServer, which runs ConnectServerAsync on a task that calls
 * ModbusTcp.ConnectServer once a second until it succeeds. Each read or write converts the library
 * result into an HslOperateResult and passes it to SetPlcObjResult. On a negative error code that
 * method reconnects at once and feeds the outcome back into Status.
 */
using HslCommunication.ModBus;
using HslCommunication;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace Common
{
    public class ModbusTcpNetEx
    {
        /// <summary>
        /// Background reconnect task. ConnectServer replaces it only once it has finished or
        /// faulted, so while a loop is running, further calls do not start a second one.
        /// </summary>
        private Task TaskConnect;
        /// <summary>
        /// Backing field for Status. It starts false, so a new instance reports disconnected until
        /// a connection attempt succeeds.
        /// </summary>
        private bool StatusValue;
        public ModbusTcpNet ModbusTcp { get; set; }

        public event Action<bool> StateEvent;
        /// <summary>
        /// Only stores the client; nothing connects here. Status stays false, and reads and writes
        /// return the not-connected result until ConnectServer is called or Status is set to false.
        /// </summary>
        public ModbusTcpNetEx(ModbusTcpNet modbus)
        {
            ModbusTcp = modbus;
        }
        /// <summary>
        /// 连接状态，改变时触发事件，断开时重连
        /// </summary>
        public bool Status
        {
            get => StatusValue;
            set
            {
                // StateEvent is raised only on a real change, but the reconnect below runs on
                // every assignment of false, including repeated ones.
                if (StatusValue != value)
                {
                    StatusValue = value;
                    StateEvent?.Invoke(value);
                }
                if (!value)
                {
                    // ConnectServerAsync also assigns Status. There the task is still running, so
                    // this call does nothing and the existing loop keeps retrying.
                    ConnectServer();
                }
            }
        }
        /// <summary>
        /// 连接服务器
        /// </summary>
        public void ConnectServer()
        {
            if (TaskConnect == null)
            {
                TaskConnect = new Task(ConnectServerAsync);
                TaskConnect.Start();
            }
            // Tasks that are running, waiting or canceled are left alone. A finished or faulted
            // loop is replaced with a fresh one.
            if (TaskConnect.Status == TaskStatus.RanToCompletion || TaskConnect.Status == TaskStatus.Faulted)
            {
                TaskConnect = new Task(ConnectServerAsync);
                TaskConnect.Start();
            }

        }
        private void ConnectServerAsync()
        {
            // Assigning Status = true after a successful attempt ends the condition, but the
            // one-second sleep still runs once before the loop exits.
            while (!Status)
            {
                var result = ModbusTcp.ConnectServer();
                this.Status = result.IsSuccess;
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// 参数转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="result"></param>
        /// <returns></returns>
        private HslOperateResult<T> ConvertResult<T>(OperateResult<T> result)
        {
            // Copies the four fields one by one into the program's own result type, so callers
            // never see the library's OperateResult.
            return new HslOperateResult<T>()
            {
                Content = result.Content,
                ErrorCode = result.ErrorCode,
                IsSuccess = result.IsSuccess,
                Message = result.Message
            };
        }
        /// <summary>
        /// Same mapping without Content, for writes that return no value.
        /// </summary>
        private HslOperateResult ConvertResult(OperateResult result)
        {
            return new HslOperateResult()
            {               
                ErrorCode = result.ErrorCode,
                IsSuccess = result.IsSuccess,
                Message = result.Message
            };
        }
        /// <summary>
        /// 读取寄存器
        /// </summary>
        /// <param name="address"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public HslOperateResult<short[]> ReadInt16(string address, ushort length)
        {

            if (Status)
            {
                // Only reads set the receive timeout (1000 ms); writes use whatever value the
                // client already holds.
                ModbusTcp.ReceiveTimeOut = 1000; //PLC返回超时时间
                var result = ConvertResult(ModbusTcp.ReadInt16(address, length));// 读取寄存器值
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                // Fails fast without touching the network. ErrorCode keeps its default of 10000,
                // so this result would not trip the negative-code check in SetPlcObjResult.
                return new HslOperateResult<short[]> { IsSuccess = false, Message = "设备未连接" };
            }
        }
        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public HslOperateResult Write(string address, ushort value)
        {
            if (Status)
            {
                var result = ConvertResult(ModbusTcp.Write(address, value));// 写入寄存器值
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                return new HslOperateResult { IsSuccess = false, Message = "设备未连接" };
            }
        }
        public HslOperateResult Write(string address, short value)
        {
            if(Status)
            {
                var result = ConvertResult(ModbusTcp.Write(address , value));
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                return new HslOperateResult { IsSuccess = false, Message = "设备未连接" };
            }
        }
        public HslOperateResult Write(string address, byte[] value)
        {
            if (Status)
            {
                var result = ConvertResult(ModbusTcp.Write(address, value));// 写入寄存器值
                SetPlcObjResult(result);
                return result;
            }
            else
            {
                return new HslOperateResult { IsSuccess = false, Message = "设备未连接" };
            }
        }
        /// <summary>
        /// 判断读取结果是否读取失败
        /// </summary>
        /// <param name="result"></param>
        public void SetPlcObjResult(HslOperateResult result)
        {
            // Only negative error codes count as link failures. A synchronous reconnect is tried
            // here, and if it fails, the Status setter starts the background retry loop. Results
            // with zero or positive codes leave Status unchanged.
            if (result.ErrorCode < 0)
            {
                this.Status = ModbusTcp.ConnectServer().IsSuccess;
            }
        }
    }
}
