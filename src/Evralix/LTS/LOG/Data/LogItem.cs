/*
 * Holds one log entry in memory: a UTC timestamp in nanoseconds since the epoch, taken at
 * construction, the raw message text, and two string-keyed maps, one for content fields and one
 * for label fields. The constructor sets all four fields so the PushBack methods work at once. The
 * properties return and replace those same objects.
 */
using System.Collections.Generic;
using Evralix.LTS.LOG.Utilities;

namespace Evralix.LTS.LOG.Data
{
    /**
    * LogItem 是一条日志内容的内存表示
    * LogItem 包括一个时间（TimeStamp）、一条原日志和多个可选的内容性key/value，以及多个可选的标签性key/value
    * 时间使用epoch表示，单位为纳秒；字段key为string类型，value为任意对象
    */
    public class LogItem
    {
        /// <summary>
        /// 日志时间，为UTC时间，为自epoch以来的纳秒数
        /// </summary>
        private long _timeStamp;

        /// <summary>
        /// 可读日志内容，即原日志
        /// </summary>
        private string _oriMsg;

        /// <summary>
        /// 内容字段
        /// </summary>
        private Dictionary<string, object> _contents;

        /// <summary>
        /// 标签字段
        /// </summary>
        private Dictionary<string, object> _labels;

        #region Method

        /// <summary>
        /// Unit 3 makes GetCurrentTimestamp return nanoseconds, and the message starts empty rather
        /// than null.
        /// </summary>
        public LogItem(){
            _timeStamp = Utils.GetCurrentTimestamp(3);
            _oriMsg="";
            _contents = new Dictionary<string, object>();
            _labels   = new Dictionary<string, object>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a key that is already present and
        /// ArgumentNullException on a null key; a null value is accepted.
        /// </summary>
        public void PushBackContents(string key, object value)
        {
            _contents.Add(key, value);
        }

        public void PushBackLabels(string key, object value)
        {
            _labels.Add(key, value);
        }

        #endregion

        #region Properties

        public long TimeStamp
        {
            get
            {
                return this._timeStamp;
            }
            set
            {
                this._timeStamp = value;
            }
        }

        public string OriMsg
        {
            get
            {
                return this._oriMsg;
            }
            set
            {
                this._oriMsg = value;
            }
        }

        /// <summary>
        /// The getter returns the live map, so changes through it alter this item; after this is
        /// set to null, PushBackContents throws NullReferenceException.
        /// </summary>
        public Dictionary<string, object> Contents
        {
            get
            {
                return this._contents;
            }
            set
            {
                this._contents = value;
            }
        }

        public Dictionary<string, object> Labels
        {
            get
            {
                return this._labels;
            }
            set
            {
                this._labels = value;
            }
        }

        #endregion
    }
}
