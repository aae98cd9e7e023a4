/*
 * Holds the pair of text encodings used for a database connection: a backend encoding and a
 * frontend encoding. It also exposes a local encoding that every instance reads from one shared
 * static field set to UTF-8. The constructor and both setters reject null, so a constructed value
 * has both encodings set. A default-initialised struct skips those checks and leaves both null.
 */
namespace System.Data.OscarClient
{
    using System;
    using System.Text;

    /// <summary>
    /// 数据库系统需要的编码格式
    /// </summary>
    internal struct Encodings
    {
        #region Fields

        /// <summary>
        /// 本地编码格式
        /// </summary>
        public static Encoding LocalInstance = Encoding.UTF8;

        #endregion

        #region Properties

        /// <summary>
        /// 获取本地编码，该属性固定为 UTF8
        /// </summary>
        public Encoding Local => LocalInstance;

        /// <summary>
        /// 后台数据库编码
        /// </summary>
        public Encoding Backend { get; private set; }

        /// <summary>
        /// 前台客户端编码
        /// </summary>
        public Encoding Frontend { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化前后台编码格式
        /// </summary>
        /// <param name="backend">后台数据库编码</param>
        /// <param name="frontend">前台客户端编码</param>
        public Encodings(Encoding backend, Encoding frontend)
        {
            // Backend is checked first, so when both arguments are null the exception names
            // backend.
            Backend = backend ?? throw new ArgumentNullException(nameof(backend));
            Frontend = frontend ?? throw new ArgumentNullException(nameof(frontend));
        }

        #endregion

        #region Methods

        /// <summary>
        /// 设置后台数据库编码
        /// </summary>
        /// <param name="backend">后台数据库编码</param>
        public void SetBackendEncoding(Encoding backend)
        {
            // Being a struct, only this instance changes; a copy taken earlier, such as one
            // returned from a property, keeps the old encoding.
            Backend = backend ?? throw new ArgumentNullException(nameof(backend), "the encoding of backend database is null.");
        }

        /// <summary>
        /// 设置前台客户端编码
        /// </summary>
        /// <param name="frontend">前台编码</param>
        public void SetFrontendEncoding(Encoding frontend)
        {
            // The same copy rule as the backend setter applies here.
            Frontend = frontend ?? throw new ArgumentNullException(nameof(frontend), "the encoding of frontend client is null.");
        }

        #endregion

    }
}
