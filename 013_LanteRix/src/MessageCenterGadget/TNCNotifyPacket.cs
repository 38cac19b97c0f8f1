/*
 * Parses a native notification packet at a given pointer into managed fields and exposes them
 * through getters. The constructor stores the pointer and size, then SetData copies the fixed
 * header into m_packet and reads each UTF-16 string at its offset from the packet start. The ID
 * and the date do not come from the packet; callers supply them with SetID and SetDate.
 * GetTncNotifyData bundles all fields into one TNC_NOTIFY_DATA value, and each flag test checks
 * one bit of the flag word.
 */
using System;
using System.Runtime.InteropServices;

namespace MessageCenterGadget{
//====================================================
// 通知制御情報
public class TNCNotifyPacket {
  // パケットデータ
	private TNC_NOTIFY_PACKET m_packet;			// パケット
	/// <summary>
	/// Start of the native buffer; every string offset in the header is relative to this address.
	/// </summary>
	private IntPtr m_packet_ptr;						// パケット構造体ポインタ
  // 解析用データ
	private uint      m_BufSize;						// バッファサイズ
	private int       m_id;									// ID
	private SYSTEMTIME m_date;						// 情報取得時間
	private uint      m_dwCategory;					// 情報カテゴリ
	private uint      m_dwResType;					// 解消条件
	private uint      m_dwFlags;					// オプション情報
	private uint      m_dwMessageId;				// メッセージID
	private string    m_MessageOwner;		// メッセージ所有モジュール名
	private string    m_WndMessage;		// ウィンドウメッセージ名
	string    m_CompoName;									// 通知メッセージコンポーネント名
	string    m_Message;										// 通知メッセージ
	/// <summary>
	/// Each string stays null when its byte count in the packet header is 0.
	/// </summary>
	string    m_ExtraXml;										// 通知メッセージエキストラ情報

  // 通知データ
  public struct TNC_NOTIFY_DATA {
    public TNC_RES_DATA   resdata;
    public uint           dwCategory;
    public uint           dwResType; // TNC_NOTIFY_CLOSE_TYPE
    public uint           dwFlag;
    public uint           dwMessageId;
    public string         strMessageOwner;
    public string         strWndMessage;
    public string         strCompoName;
    public string         strMessage;
    public string         strExtraXml;
  }

  // 解消通知データ
  public struct TNC_RES_DATA {
    public int ID; // TNC_NOTIFY_ID
    /// <summary>
    /// GetTncNotifyData does not fill this field, so there it keeps its default of 0.
    /// </summary>
    public int res; // TNC_NOTIFY_CLOSE_RES
    public SYSTEMTIME date;
  }

	[DllImport("kernel32.dll")]
	private static extern bool SystemTimeToFileTime(ref SYSTEMTIME st, ref System.Runtime.InteropServices.FILETIME ft);

	//==============================================
  //【通知情報取得】イベント通知用パケット内からパケット情報取得
  public int GetPacketInfo(ref uint pdwCategory,ref uint pdwRestType,
                           ref uint pdwFlag, ref uint pdwMessageId) {
    // Always returns 0; the results are passed back through the ref parameters.
    pdwCategory = m_dwCategory;
    pdwRestType = m_dwResType;
    pdwFlag = m_dwFlags;
    pdwMessageId = m_dwMessageId;
    return 0;
  }
  //【通知取得】ウィンドウメッセージ取得
  public string GetWndMessage() {
    return m_WndMessage;
  }
  //【通知取得】コンポーネント名取得
  public string GetCompoName() {
    return m_CompoName;
  }
  //【通知取得】通知メッセージ取得
  public string GetMessage() {
    return m_Message;
  }
  //【通知取得】メッセージ所有モジュール名
  public string GetMessageOwner() {
    return m_MessageOwner;
  }
  //【通知取得】通知データ
  public TNC_NOTIFY_DATA GetTncNotifyData() {
    TNC_NOTIFY_DATA data = new TNC_NOTIFY_DATA();
    // ID and date are whatever SetID and SetDate last stored, not values read from the packet.
    data.resdata.ID = m_id;
    data.resdata.date = m_date;
    data.dwCategory = m_dwCategory;
    data.dwResType = m_dwResType;
    data.dwFlag = m_dwFlags;
    data.dwMessageId = m_dwMessageId;
    data.strMessageOwner = m_MessageOwner;
    data.strWndMessage = m_WndMessage;
    data.strCompoName = m_CompoName;
    data.strMessage = m_Message;
    data.strExtraXml = m_ExtraXml;
    return data;
  }
  //【通知取得】通知カテゴリ取得
  public int GetCategory() {
    // The uint is cast to int, so in an unchecked context values above int.MaxValue come back
    // negative.
    return (int)m_dwCategory;
  }
  //【通知取得】メッセージID
  public int GetMessageId() {
    return (int)m_dwMessageId;
  }
  //【通知取得】重要度判定
  public bool isCritical() {
    // True when the critical bit is set, whatever the other bits hold.
    if((m_dwFlags & (uint)TNC_NOTIFY_FLAGS.TNC_NOTIFY_CRITICAL) > 0)
      return (true);
    else
      return (false);
  }
  //【通知取得】即時通知判定
  public bool isImmediate() {
    if((m_dwFlags & (uint)TNC_NOTIFY_FLAGS.TNC_NOTIFY_IMMEDIATE) > 0)
      return (true);
    else
      return (false);
  }
  //【通知取得】通知キューイング判定
  public bool isNotQueued() {
    if((m_dwFlags & (uint)TNC_NOTIFY_FLAGS.TNC_NOTIFY_NOT_QUEUED) > 0)
      return (true);
    else
      return (false);
  }
  //【通知取得】一回通知判定
  public bool isStatic() {
    if((m_dwFlags & (uint)TNC_NOTIFY_FLAGS.TNC_NOTIFY_STATIC) > 0)
      return (true);
    else
      return (false);
  }
  //【通知取得】解消フラグによるクローズ有無判定
  public bool isCloseOnRes() {
    if((m_dwFlags & (uint)TNC_NOTIFY_FLAGS.TNC_NOTIFY_CLOSE_ON_RES) > 0)
     return (true);
    else
     return (false);
  }
  //【通知取得】パケットバッファサイズ取得
  public uint GetBufSize() {
    return m_BufSize;
  }
  //【通知】ID設定
  public void SetID(int id) {
    m_id = id;
  }
  //【通知】日時設定
  public void SetDate(SYSTEMTIME date) {
    m_date = date;
  }
	public SYSTEMTIME GetDate(){
		return m_date;
		}
	public ulong GetDate64(){
		SYSTEMTIME date1=m_date;
		System.Runtime.InteropServices.FILETIME date2=new System.Runtime.InteropServices.FILETIME();
		// Converts to FILETIME, a 64-bit count of 100-nanosecond intervals split into two 32-bit
		// halves; the call's return value is not checked.
		SystemTimeToFileTime(ref date1,ref date2);
		// Casting the low half to uint before widening prevents sign extension, so a low word of
		// 0xFFFFFFFF adds 4294967295 rather than -1.
		ulong retCode=(ulong)((uint)(date2.dwLowDateTime)  & 0xFFFFFFFFL);
		// The high half is shifted up by 32 bits; for example, high 1 and low 5 give 0x100000005.
		retCode+=(ulong)(date2.dwHighDateTime * 0x100000000L);
		return retCode;
		}
  //【通知】ID取得
  public int GetID() {
    return m_id;
  }
  //【解消通知登録】解消種類取得
  public int GetResType() {
    return (int)m_dwResType;
  }
  //【内部通知処理】パケットからデータをセット
  private void SetData(uint size) {
    // Copies the fixed-size header out of the native buffer into a managed struct.
    m_packet = (TNC_NOTIFY_PACKET)Marshal.PtrToStructure(m_packet_ptr, typeof(TNC_NOTIFY_PACKET));
    m_dwCategory = m_packet.dwCategory;
    m_dwResType = m_packet.dwResType;
    m_dwFlags = m_packet.dwFlag;
    m_dwMessageId =m_packet.dwMessageId;
    // Each string is read from the packet start plus its offset up to the terminating null
    // character, and only when its byte count is positive; for example, an offset of 0x40 reads
    // from m_packet_ptr + 0x40.
    if(m_packet.cbMessageOwner > 0)
      m_MessageOwner = Marshal.PtrToStringUni(
                                 new IntPtr(m_packet_ptr.ToInt64() + m_packet.dwMessageOwnerOffset));
    if(m_packet.cbWndMessage > 0)
      m_WndMessage = Marshal.PtrToStringUni(
                                 new IntPtr(m_packet_ptr.ToInt64() + m_packet.dwWndMessageOffset));
    if(m_packet.cbCompoName > 0)
      m_CompoName = Marshal.PtrToStringUni(
                                 new IntPtr(m_packet_ptr.ToInt64() + m_packet.dwCompoNameOffset));
    if(m_packet.cbMessage > 0)
      m_Message = Marshal.PtrToStringUni(
                                 new IntPtr(m_packet_ptr.ToInt64() + m_packet.dwMessageOffset));
    if(m_packet.cbExtraXml > 0)
      m_ExtraXml = Marshal.PtrToStringUni(
                                 new IntPtr(m_packet_ptr.ToInt64() + m_packet.dwExtraXmlOffset));
  }
  //【通知解析初期化】パケットポインタから通知情報取得
  public TNCNotifyPacket(IntPtr packet,uint size) {
    // The buffer must hold the whole header and every string it points to while this constructor
    // runs, because SetData reads them all here.
    m_packet_ptr = packet;
    m_BufSize = size;
    SetData(size);
  }
}
}
