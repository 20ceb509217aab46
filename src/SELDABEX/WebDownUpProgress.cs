/*
 * Tracks the progress of one transfer. Callers set Size, report completed byte counts through
 * AddDidSize, and read Percent, Speed and SpeedString for display, while Err, IsLost and IsSuccess
 * hold the outcome. Two separate clocks are used. Assigning Size stamps the start time that
 * TotalSeconds and TotalMilliseconds measure from. A Stopwatch, started by Start or by the first
 * AddDidSize, times the speed figure. Stop halts that Stopwatch and raises ForceStop, which
 * nothing here clears.
 */
using System;
using System.Windows.Forms;
using System.Web;
using System.Web.Script.Serialization;
using System.Diagnostics;


namespace SELDABEX
{
    /// <summary>
    /// 文件"保存"或下载的进度记录和状态控制
    /// </summary>
    public class WebDownUpProgress
    {
        private string _Err;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string Err
        {
            get
            {
                return this._Err;
            }
            set
            {
                this._Err = value;
            }
        }

        private long iSize = 0;
        /// <summary>
        /// 总大小
        /// </summary>
        public long Size
        {
            get
            {
                return this.iSize;
            }
            set
            {
                this.iSize = value;
                // Setting the total restarts the elapsed-time clock, so TotalSeconds and
                // TotalMilliseconds count from the latest Size assignment.
                this.dStart = DateTime.Now;
            }
        }

        /// <summary>
        /// 总秒数
        /// </summary>
        public int TotalSeconds
        {
            get { return (int)(DateTime.Now - this.dStart).TotalSeconds; }
        }

        /// <summary>
        /// 总毫秒数
        /// </summary>
        public int TotalMilliseconds
        {
            get { return (int)(DateTime.Now - this.dStart).TotalMilliseconds; }
        }

        private bool bIsLost;
        /// <summary>
        /// 是否丢失
        /// </summary>
        public bool IsLost
        {
            get { return this.bIsLost; }
            set { this.bIsLost = value; }
        }

        private bool bIsSuccess;
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess
        {
            get { return this.bIsSuccess; }
            set { this.bIsSuccess = value; }
        }

        private long iDidSize;
        /// <summary>
        /// 已完成字节数
        /// </summary>
        public long DidSize
        {
            get { return this.iDidSize; }
            set { this.iDidSize = value; }
        }

        private Stopwatch sp = new Stopwatch();
        /// <summary>
        /// 添加完成数
        /// </summary>
        /// <param name="value"></param>
        public void AddDidSize(long value)
        {
            this.iDidSize += value;
            // If Start was not called, the first report only starts timing and returns without a
            // speed. Its bytes still stay in the running total, so they count in every later speed
            // figure.
            if (!this.sp.IsRunning)
            {
                this.sp.Start();
                return;
            }
            long timeSpan = this.sp.ElapsedMilliseconds;
            // Flooring at one millisecond avoids dividing by zero when a report arrives right
            // after timing began.
            if (timeSpan < 1)
            {
                timeSpan = 1;
            }
            // Gives the average bytes per second over the whole timed span, not the latest chunk.
            // For example, 3000 bytes after 1500 ms gives 3000*1000/1500 = 2000.
            this.iSpeed = (int)(this.iDidSize * 1000 / timeSpan);
        }

        /// <summary>
        /// 百分比
        /// </summary>
        public float Percent
        {
            get
            {
                if (this.iDidSize == 0)
                {
                    return 0;
                }
                else
                {
                    // Both operands are long, so the result is truncated before it becomes a
                    // float. For example, 150 of 400 bytes gives 15000/400 = 37, not 37.5.
                    return (this.iDidSize * 100 / this.Size);
                }
            }
        }

        private int iSpeed;
        /// <summary>
        /// 速度
        /// </summary>
        public int Speed
        {
            get
            {
                return this.iSpeed;
            }
        }

        /// <summary>
        /// 速度--字符串
        /// </summary>
        public string SpeedString
        {
            get
            {
                var tmp = string.Empty;
                // The thresholds are strict and each division truncates. Exactly 1048576 falls to
                // the kilobyte branch and shows 1024, while 2500000 shows 2 in the megabyte
                // branch. Unit suffixes come from resource strings.
                if (this.iSpeed > 1048576)
                {
                    tmp = (this.iSpeed / 1024 / 1024).ToString() + EncodingNames.ResourceStrings.GetString(4746);
                }
                else
                {
                    if (this.iSpeed > 1024)
                    {
                        tmp = (this.iSpeed / 1024).ToString() + EncodingNames.ResourceStrings.GetString(4758);
                    }
                    else
                    {
                        tmp = string.Concat(this.iSpeed.ToString(), EncodingNames.ResourceStrings.GetString(4770));
                    }
                }
                return tmp;
            }
        }

        private DateTime dStart;

        private bool bForceStop;

        /// <summary>
        /// 强制停止
        /// </summary>
        public bool ForceStop
        {
            get
            {
                return this.bForceStop;
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        public void Start()
        {
            this.sp.Start();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            this.sp.Stop();
            // The flag stays raised after this call, so code polling ForceStop keeps seeing the
            // stop request.
            this.bForceStop = true;
        }
    }
}
