/*
 * Describes one document-conversion job as a data contract: which project and conversion it
 * belongs to, where the source and output files are, its state text, its page progress and any
 * error text. The constructors fill progressively more fields. The rest are filled through the
 * property setters. Identity rests on ConvertID plus ProjectNumber alone, so Equals and
 * GetHashCode ignore every progress or path field, and items stay equal as they advance.
 */
using System;
using System.Runtime.Serialization;

namespace Ixlano.Service.Interface
{
    /// <summary>
    /// The data contract serializer writes and reads only the [DataMember] properties, and it does
    /// not run these constructors when rebuilding an item, so values arrive only through the
    /// setters.
    /// </summary>
    [DataContract()]
    public class ConvertItem : IEquatable<ConvertItem>
    {
        /// <summary>
        /// initialize 方法-设置projectnumber和ConverID
        /// </summary>
        /// <param name="ProjectNo">project number</param>
        /// <param name="ID">convert id</param>
        public ConvertItem(string ProjectNo, string ID)
        {
            // Only the two identity fields are set. Strings stay null, counts stay 0 and
            // CreateTime stays DateTime.MinValue, which is enough for an item used just to match
            // another through Equals.
            _projectNumber = ProjectNo;
            _convertID = ID;
        }

        public ConvertItem(string key, string ProjectNo, string ID, string originfilePath)
        {
            // This form adds the unique key and source path, but ConvertPath, ConvertState and the
            // page counts remain unset.
            _uniqueKey = key;
            _projectNumber = ProjectNo;
            _convertID = ID;
            _originfilePath = originfilePath;
        }

        public ConvertItem(string key, string ProjectNo, string ID, string originfilePath, string convertPath)
        {
            _uniqueKey = key;
            _projectNumber = ProjectNo;
            _convertID = ID;
            _originfilePath = originfilePath;
            _convertPath = convertPath;
        }

        public ConvertItem(string key, string ProjectNo, string ID, string originfilePath, string convertPath,
                           string Status, int currentPageNo, int totalPage, string exception)
        {
            // This is the fullest form. Status goes straight into ConvertState without checks, and
            // currentPageNo is not compared with totalPage.
            _uniqueKey = key;
            _projectNumber = ProjectNo;
            _convertID = ID;
            _originfilePath = originfilePath;
            _convertPath = convertPath;
            _convertState = Status;
            _currentPageNo = currentPageNo;
            _totalPage = totalPage;
            _exception = exception;
        }

        /// <summary>
        /// Each field backs one property directly. No constructor sets _serviceID, _reConverter or
        /// _createtime, so those come only from their setters or deserialization.
        /// </summary>
        private string _uniqueKey;
        private string _projectNumber;
        private string _convertID;
        private string _serviceID;
        private int _reConverter;
        private string _originfilePath;
        private string _convertPath;
        private string _convertState;
        private int _currentPageNo;
        private int _totalPage;
        private string _exception;
        private DateTime _createtime;

        [DataMember()]
        public string ConvertID
        {
            set { _convertID = value; }
            get { return _convertID; }
        }

        [DataMember()]
        public string ServiceID
        {
            set { _serviceID = value; }
            get { return _serviceID; }
        }

        [DataMember()]
        public int ReConverter
        {
            set { _reConverter = value; }
            get { return _reConverter; }
        }

        [DataMember()]
        public string OriginfilePath
        {
            set { _originfilePath = value; }
            get { return _originfilePath; }
        }

        [DataMember()]
        public string ConvertPath
        {
            set { _convertPath = value; }
            get { return _convertPath; }
        }

        [DataMember()]
        public string ConvertState
        {
            set { _convertState = value; }
            get { return _convertState; }
        }

        [DataMember()]
        public string ProjectNumber
        {
            set { _projectNumber = value; }
            get { return _projectNumber; }
        }

        [DataMember()]
        public int TotalPage
        {
            set { _totalPage = value; }
            get { return _totalPage; }
        }

        [DataMember()]
        public int CurrentPageNo
        {
            set { _currentPageNo = value; }
            get { return _currentPageNo; }
        }

        [DataMember()]
        public DateTime CreateTime
        {
            set { _createtime = value; }
            get { return _createtime; }
        }

        [DataMember()]
        public string UniqueKey
        {
            set { _uniqueKey = value; }
            get { return _uniqueKey; }
        }

        [DataMember()]
        public string Exception
        {
            set { _exception = value; }
            get { return _exception; }
        }

        /// <summary>
        /// An auto-property with no backing field here; it stays 0 unless set.
        /// </summary>
        [DataMember()]
        public Int64 ProcessorAffinity { set; get; }

        #region IEquatable<ConvertItem> 成员

        /// <summary>
        /// 用ConvertID 和 ProjectNumber比对是否相同
        /// </summary>
        /// <param name="other">要比对的项</param>
        /// <returns>是否相同</returns>
        public bool Equals(ConvertItem other)
        {
            // String == is ordinal and treats two nulls as equal, so two items whose IDs are both
            // null are equal. UniqueKey, paths and state are never compared, so an item at page 3
            // equals the same job at page 10.
            if (other == null)
                return false;
            else
                return ConvertID == other.ConvertID && ProjectNumber == other.ProjectNumber;
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for any object that is not a ConvertItem, which the typed
            // Equals answers with false, so mixed-type comparisons never throw.
            return Equals(obj as ConvertItem);
        }

        /// <summary>
        /// 重载GetHashCode 基于成员的字符串连接
        /// </summary>
        public override int GetHashCode()
        {
            // Null parts become empty strings so a partly built item can still be hashed, matching
            // Equals where two null IDs are equal.
            // Joining without a separator lets different pairs hash alike, e.g. ID "12" with
            // project "3" and ID "1" with project "23" both hash "123"; Equals still tells them
            // apart. Changing ConvertID or ProjectNumber after insertion into a hashed set or
            // dictionary strands the item under its old hash.
            return ((ConvertID ?? "") + (ProjectNumber ?? "")).GetHashCode();
        }

        #endregion IEquatable<ConvertItem> 成员
    }
}
