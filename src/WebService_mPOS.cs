using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;

using WebManageTransaction;
using POSTypeClass;
using Newtonsoft.Json;

namespace WebService_mPOS
{
    /// <summary>
    /// Writes one line per call to a daily log file under the application's Log\WsPosLog folder.
    /// </summary>
    internal class LogInfo
    {
        /// <summary>
        /// Must run inside an ASP.NET request, because the folder comes from HttpContext.Current.
        /// Outside a request that property is null and the call throws before anything is written.
        /// </summary>
        public static void WriteLogInfo(String szMsg)
        {
            // Both folders are created outside the try block below, so a failure here, such as no
            // write permission, reaches the caller. Failures while writing are ignored.
            String szDirectoryPath = HttpContext.Current.Request.PhysicalApplicationPath + "\\Log";
            if (!Directory.Exists(szDirectoryPath)) Directory.CreateDirectory(szDirectoryPath);

            szDirectoryPath += "\\WsPosLog";
            if (!Directory.Exists(szDirectoryPath)) Directory.CreateDirectory(szDirectoryPath);

            // There is one file per local calendar day. The year is padded to four digits and the
            // month and day to two, so month 3 and day 5 become "03" and "05" and the file names
            // sort in date order.
            String szLogPath = szDirectoryPath + "\\WsPosLog_" + DateTime.Today.Year.ToString("#0000") + DateTime.Today.Month.ToString("#00")
                + DateTime.Today.Day.ToString("#00") + ".log";

            TextWriter writer;
            // Any error while opening or writing the file is swallowed, so logging never makes the
            // calling method fail. A lost line leaves no trace.
            try
            {
                // The second argument opens the file for appending, so lines from earlier calls
                // that day are kept. The file is created if it does not exist yet.
                writer = new StreamWriter(szLogPath, true);
                // The date part follows the server's current culture, while the time is always
                // 24-hour with milliseconds.
                writer.Write(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss.fff") + " : ");
                writer.WriteLine(szMsg);
                writer.Close();
            }
            catch (Exception)
            { }
        }
    }
    public class WS_VersionInfo
    {
        public double WS_Version;
        public string szWS_BuildVersion;
        public string szFrontBuildVersion;
        public string dtBuildVersion;
    }
    public class WS_ResultInfo
    {
        public int iResultID;
        public String szResultData;
        public int iExtraInteger;
        public String szExtraString;
    }
    /// <summary>
    /// Extra options attached to an order line. Quantity and prices are decimals, so fractional
    /// amounts are kept exactly.
    /// </summary>
    public class POSData_CommentInfo
    {
        public int iOrderID;
        public int iCommentID;                      //Comment อาหาร 
        public decimal fCommentQty;                 //จำนวน Comment
        public decimal fCommentPrice;               //ราคา Comment
        public decimal fDiscountPrice;              //ราคาส่วนลดของอาหาร
    }
    public class POSData_PaymentAmount
    {
        public int iPaymentAmountID;                //รหัสวิธีจ่าย
        /// <summary>
        /// This is an int, so only whole amounts fit here, while fTotalPaymentAmount on the order
        /// is a decimal.
        /// </summary>
        public int iAmount;                         //จำนวนเงิน
    }
    /// <summary>
    /// One ordered item as sent by a device. Neither list is initialised, so a new instance holds
    /// null lists, and code reading them has to allow for null as well as empty.
    /// </summary>
    public class POSData_OrderItemInfo
    {
        public int iProductID;                      //รหัสอาหาร
        public decimal fProductPrice;               //ราคาอาหาร
        public decimal fProductQty;                 //จำนวน
        public decimal fDiscountPrice;              //ราคาส่วนลดของอาหาร
        public String szOrderComment;               //Note ของอาหาร
        public int iSaleMode;                       //รูปแบบการคำนวณ 0=NONE, 1=VAT EXCLUDE, 2=NETTOTAL
        public int iSeatID;                         //หมายเลขที่นั่ง
        public int iCourseID;                       //หมายเลขที่สั่ง

        public List<POSData_CommentInfo> xListCommentInfo;  //List Comment หลายๆอาหาร
        public List<POSData_ChildOrderSetLinkType7Info> xListChildOrderSetLinkType7; //SetBuffet Option
    }
    public class Data_OrderDetail
    {
        public int iOrderID;
        public int iItemID;
        public String szItemName;
        public Decimal fItemQty;
        public Decimal fItemPrice;
    }
    /// <summary>
    /// WS_ResultInfo.iResultID of a call that worked or failed.
    /// </summary>
    public enum WS_ResultID
    {
        SUCCESS = 0,
        ERROR = -1
    }
    /// <summary>
    /// Program properties read through ClassLibPOS.GetProgramPropertyInt. QUESTION_PROGRAM_TYPE is
    /// the open-table option: 1 open with the questionnaire, 2 with the guest count it gives,
    /// 3 with its numeric answers of three groups.
    /// </summary>
    public static class POSMasterEnum
    {
        public enum ProgramPropertyEnum
        {
            QUESTION_PROGRAM_TYPE = 1075
        }
    }
    /// <summary>
    /// An order together with its payments. The bill carries its own sale mode in iTransSaleMode,
    /// separate from the iSaleMode on each item, with the same 0/1/2 codes.
    /// </summary>
    public class POSData_OderTransInfo
    {
        public List<POSData_OrderItemInfo> xListOrderItem;              //List อาหาร
        public List<POSData_PaymentAmount> xListPaymentAmount;          //รายการการจ่ายเงิน
        public int iTransSaleMode;                  //รูปแบบการคำนวณ 0=NONE, 1=VAT EXCLUDE, 2=NETTOTAL
        public decimal fTotalPaymentAmount;         //ยอดเงินรวมการจ่ายเงิน
        public int iPromotionID;                    //รหัสโปรโมชั่น
        public String szTransNote;                  //หมายเหตุบิล
        public int iTableID;                        //รหัสโต๊ะ
    }
    /// <summary>
    /// A set-menu option chosen under an order line. It has a comment list but no child option list
    /// of its own, so options nest only one level below the parent item.
    /// </summary>
    public class POSData_ChildOrderSetLinkType7Info
    {
        public int iOrderID;
        public int iProductID;                      //รหัสอาหาร
        public decimal fProductPrice;               //ราคาอาหาร
        public decimal fProductQty;                 //จำนวน
        public decimal fDiscountPrice;              //ราคาส่วนลดของอาหาร
        public string szOrderComment;               //Note ของอาหาร
        public List<POSData_CommentInfo> xListCommentInfo;  //List Comment หลายๆอาหาร
        public int iPGroupID;
        public int iSetGroupNo;

    }
    /// <summary>
    /// Kitchen display state for one order line. The submit and finish times are strings, so any
    /// sorting or elapsed-time work needs them parsed in a format both sides agree on.
    /// </summary>
    public class KDSData_OrderProcessInfo
    {
        public int iProcessID;                          //รหัส
        public int iOrderDetailID;                      //รหัส order detail
        public int iProductID;                          //รหัสสินค้า
        public String szProductName;                    //ชื่อสินค้า
        public int iProductType;                        //ประเภทอาหาร
        public int iOrderStatusID;                      //สถานะ item ที่ cook 
        public decimal fOrderQty;                       //จำนวนอาหาร
        public String szStaffOrder;                     //คนที่สั่ง
        public int iPrintStatus;                        //สถานะปริ้น
        public int iIsSendKDS;                          //สถานะส่ง KDS 
        public int iProcessStatusID;                    //สถานะ process bar
        public String szSubmitOrderDateTime;
        public String szFinishOrderDateTime;
        public int iWaitMinTime;                        //นาทีที่เริ่มต้น
    }
    public class RegisterLicenseInfo
    {
        public string szLicenseCode;                    //License code
        public string szDeviceKeyCode;                  //Device key code
        public string szRegisterCode;                   //Register code
        public int iTotalLicense;                       //จำนวนลิสเซ็น
        public string szMerchantName;                   //ชื่อ Merchant
        public string szBrandName;                      //ชื่อ Brand
        public string szShopName;                       //ชื่อร้าน
    }
    /// <summary>
    /// A sale upload for one session: the session record, its bills and its cash movements.
    /// </summary>
    public class POSData_SaleTransaction
    {
        public SaleTable_Session xTableSession;
        public List<SaleData_SaleTransaction> xArySaleTransaction;
        public List<SaleData_CashInOutTransaction> xAryCashInOutTransaction;
    }
    /// <summary>
    /// The end-of-day upload. It can carry several sessions plus one end-day summary, while bills
    /// and cash movements come in flat lists not grouped by session. Each bill and cash movement
    /// has its own iSessionID, which is what ties it to an entry in xAryTableSession.
    /// </summary>
    public class POSData_EndDaySaleTransaction
    {
        public List<SaleTable_Session> xAryTableSession;
        public SaleTable_SessionEndDay xTableSessionEndDay;
        public List<SaleData_SaleTransaction> xArySaleTransaction;
        public List<SaleData_CashInOutTransaction> xAryCashInOutTransaction;
    }
    public class SaleData_SessionInfo
    {
        public SaleTable_Session xTableSession;
        public SaleTable_SessionEndDay xTableSessionEndDay;
    }
    /// <summary>
    /// All date and time fields here are strings, so the sender and this service must agree on
    /// their format; nothing in this type checks it.
    /// </summary>
    public class SaleTable_Session
    {
        public int iSessionID;                  //ไม่ต้องใส่  Session ID  
        public int iComputerID;                 //รหัสเครื่อง
        public int iShopID;                     //รหัสร้าน
        public String szSessionUUID;            //ไม่ต้องใส่  UUID
        public String dtSessionDate;            //วันที่ขาย
        public String dtOpenSessionDateTime;    //เวลาเปิด Session 
        public String dtCloseSessionDateTime;   //เวลาปิด  Session
        public decimal fOpenSessionAmount;      //ยอดเปิด  Session
        public decimal fCloseSessionAmount;     //ยอดปิด  Session
        public int iOpenStaffID;                //รหัสพนักงานเปิดบิล
        public int iCloseStaffID;               //รหัสพนักงานปิดบิล
        public int iIsEndDaySession;            //รหัสยืนยันการ EndDay
    }
    /// <summary>
    /// Totals for one sale date: the receipt count as an int and the receipt amount as a decimal.
    /// </summary>
    public class SaleTable_SessionEndDay
    {

        public String dtSessionDate;            //Session Date
        public String dtEndDayDateTime;         //เวลา End Day
        public int iTotalQtyReceipt;            //จำนวนใบเสร็จ
        public decimal fTotalAmountReceipt;     //ยอดรวมใบเสร็จ
    }
    /// <summary>
    /// One bill with its lines, promotions, payments and survey answers. The child rows repeat
    /// iTransactionID, iComputerID and iShopID as plain values rather than pointing to the header
    /// object.
    /// </summary>
    public class SaleData_SaleTransaction
    {
        public SaleTable_OrderTransaction xOrderTransaction;
        public List<SaleTable_OrderDetail> xAryOrderDetail;
        public List<SaleTable_OrderPromotion> xAryOrderPromotion;
        public List<SaleTable_PaymentDetail> xAryPaymentDetail;
        public List<Question_AnswerData> xAryQuestion_AnswerData;
    }
    public class SaleTable_OrderTransaction
    {
        public int iTransactionID;              //รหัสบิล
        public int iComputerID;                 //รหัสเครื่อง
        public int iShopID;                     //รหัสร้าน
        public String szUDID;                   //UDID
        public int iOpenStaffID;                //รหัสพนักงานเปิดบิล
        public String dtOpenTime;               //เวลาเปิดบิล
        public String dtCloseTime;              //เวลาปิดบิล
        public int iSaleMode;                   //รูปแบบการคำนวณ
        public String szQueueName;              //ชื่อควิว
        public int iNoCust;                     //จำนวนลูกค้า
        public int iDocType;                    //รหัสประเภทเอกสาร
        public int iTransactionStatusID;        //สถานะบิล
        public int iReceiptYear;                //ปีที่ใบเสร็จ
        public int iReceiptMonth;               //เดือนที่ใบเสร็จ
        public int iReceiptID;                  //เลขต่อท้ายใบเสร็จ
        public String szReceiptNo;              //เลขใบเสร็จ
        public String dtSaleDate;               //วันที่ขาย
        public decimal fTransVAT;               //ยอด vat รวม
        public decimal fServiceCharge;          //ค่าเซอร์วิส
        public decimal fServiceChargeVAT;       //vat ค่าเซอร์วิส
        public decimal fTransactionVatable;     //vat รวม
        public decimal fVatPercent;             //เปอร์เซ็น vat
        public decimal fTransactionExcludeVAT;  //ยอดก่อนยกเว้น vat
        public decimal fServiceChargePercent;   //เปอร์เซ็นค่าเซอร์วิส 
        public int iIsCalcServiceCharge;        //คิด service charge ของรายการก่อนหรือไม่ 0=ไม่ service charge 1=service charg
        public int iSessionID;                  //รหัส Session
        public int iVoidStaffID;                //รหัสพนักงานยกเลิกรายการ
        public String szVoidReason;             //เหตุผลที่ยกเลิกรายการ
        public String dtVoidTime;               //เวลาที่ยกเลิกรายการ
        public int iMemberID;                   //รหัสสมาชิก
        public int iMemberDiscountID;           //รหัสส่วนลดสมาชิก
        public String szTransactionNote;        //หมายเหตุรายการขาย
        public String szEJ_SaleTransaction;     //EJ SaleTransaction ไม่ระบุ Server จะ gen ให้ เป็น Optional
        public String szEJ_VoidTransaction;     //EJ Void Transaction ไม่ระบุ Server จะ gen ให้ เป็น Optional
    }
    public class SaleTable_OrderDetail
    {
        public int iOrderDetailID;              //รหัส orderdetail
        public int iTransactionID;              //รหัส transaction
        public int iComputerID;                 //รหัสเครื่องที่ทำรายการ
        public int iShopID;                     //รหัสร้าน
        public int iProductID;                  //รหัสอาหาร
        public int iProductTypeID;              //ประเภทอาหาร
        public int iSaleMode;                   //รูปแบบการคำนวณ
        public decimal fQty;                    //จำนวนอาหาร
        public decimal fPricePerUnit;           //ราคาต่อหน่วย
        public decimal fRetailPrice;            //ของเดิมที่แก้ไขราคา
        public decimal fSalePrice;              //ราคาขาย
        public decimal fTotalVatAmount;         //ยอดรวม vat
        public int iVatType;                    //ชนิด vat  0=NONE, 1=VAT EXCLUDE, 2=NETTOTAL
        public int iStatusID;                   //สถานะรายการ
        public decimal fMemberDiscountAmount;   //พิมพ์ตัวอักษรมาเลย เปอร์เซ็น ของ ยอดสมาชิก
        public decimal fPriceDiscountAmount;    //พิมพ์ตัวอักษรมาเลย เปอร์เซ็น ของ ราคาอาหาร
        public int iParentOrderDetailID;        //เป็น 0 เสมอ

        public List<POSData_CommentInfo> xListCommentInfo;  //List Comment
        public List<POSData_ChildOrderSetLinkType7Info> xListChildOrderSetLinkType7; //SetBuffet Option
    }
    public class SaleTable_OrderPromotion
    {
        public int iOrderDetailID;              //รหัส orderdetail
        public int iTransactionID;              //รหัส transaction
        public int iComputerID;                 //รหัสเครื่อง
        public int iShopID;                     //รหัสร้าน
        public int iDiscountTypeID;             //ประเภท discount      0=NONE,1=PRICE_DISCOUNT,2=COUPON,3=PROMOTION,4=MEMBER
        public int iPromotionID;                //รหัส Promotion /PriceID /CouponID/MemberID (ตามประเภท discount)
        public decimal fDiscountPrice;          //ราคา Discount
        public decimal fPriceAfterDiscount;     //ราคาอาหารหลัง Discount
        public String szCouponHeader;           //Coupon เลขในใบเสร็จ เฉพาะตอน Discount 2 ไม่มีส่ง String.Empty
    }
    public class SaleTable_PaymentDetail
    {
        public int iPaymentDetailID;            //รหัสอ้างอิง paymentdetail
        public int iTransactionID;              //รหัสอ้างอิง transaction
        public int iComputerID;                 //รหัสเครื่อง
        public int iShopID;                     //รหัสร้าน
        public int iPayTypeID;                  //รหัสรูปแบบการจ่าย
        public decimal fPayAmount;              //ราคาที่จ่าย
        public String szCreditCardNo;           //X มัดเลขไว้ ตจ - ตวจ - ตวจ - ตจ
        public int iExpireMonth;                //X บัตรหมดอายุเดือน
        public int iExpireYear;                 //X ปี  
        public int iBankNameID;                 //X รหัสธนาคาร
        public int iCreditCardType;             //X ประเภทการ์ด
        public decimal fPaymentVat;             //vat การจ่าย
        public String szRemark;                 //remark
    }
    /// <summary>
    /// Cash drawn out or returned within a session. The total is in fTotalPrice and the per-item
    /// breakdown is in xListCashInOutDetail.
    /// </summary>
    public class SaleData_CashInOutTransaction
    {
        public int iTransID;                    //รหัส transaction
        public int iCompID;                     //รหัสเครื่อง
        public String szUDDID;                  //UDID เปิดโต๊ะ No tax เอ้ย เว้นว่างไว้เหอะ
        public String szCashOutDate;            //วันที่เบิก
        public int iStaffID;                    //รหัสพนักงาน
        public String szCashOutDateTime;        //วันที่ เวลา เบิก
        public int iDocType;                    //ประเภทเอกสาร
        public int iReceiptYear;                //ปีใบเสร็จ
        public int iReceiptMonth;               //เดือนใบเสร็จ
        public int iReceiptID;                  //เลขต่อท้ายใบเสร็จ
        public String szReceiptNo;              //เลขใบเสร็จ format มาจาก server ให้เป็น csh70320.10001 ปีพศ เดือน ค่าคงที่ + เลข 5 หลัก
        public int iSessionID;                  //รหัส Session
        public decimal fTotalPrice;             //ยอดเบิก
        public int iStatusID;                   //สถานะ 0 = ไม่ยกเลิก 1= ยกเลิก
        public int iMovement;                   //0 = เบิกเงิน 1=คืนเงิน
        public String szCashOutNote;            //หมายเหตุ
        public int iVoidStaffID;                //รหัสพนักงานยกเลิก
        public String szVoidReason;             //เหตุผลยกเลิก
        public String szVoidDateTime;           //วันที่ยกเลิกรายการ
        public List<SaleData_CashInOutDetail> xListCashInOutDetail; //รายการ cashinout
    }
    public class SaleData_CashInOutDetail
    {
        public int iOrderID;                    // 0 
        public int iProductID;                  // รหัสรายจ่าย
        public decimal fCashOutPrice;           // ยอดเบิกรายการ
        public int iCashOutType;                // Movement
        public int iStatusID;                   // 0
    }
    /// <summary>
    /// A stock document header with its product lines. The lines carry no document id, so they
    /// belong to the header only through this wrapper.
    /// </summary>
    public class POSData_InventoryDocument
    {
        public POSData_Document xInvDocument;
        public List<POSData_DocDetail> xAryInvDocDetail;
    }
    public class POSData_Document
    {
        public int iDocumentID;                     //รหัส document
        public int iShopID;                         //รหัส shop
        public String szUDID;                       //UDID Copy
        public int iDocumentTypeID;                 //รหัสประเภทเอกสาร
        public int iDocumentYear;                   //ปีเอกสาร
        public int iDocumentMonth;                  //เดือนเอกสาร
        public int iDocumentNo;                     //หมายเลขเอกสาร
        public String szDocumentDate;               //วันที่ในเอกสาร
        public int iUpdateBy;                       //รหัสพนักงานผู้ทำรายการ
        public String szUpdateDate;                 //วัน-เวลาที่ทำรายการ
        public int iDocumentStatus;                 //สถานะ เอกสาร
        public String szDocumentRemark;             //คำอธิบายเอกสาร
    }
    public class POSData_DocDetail
    {
        public int iProductID;                      //รหัสสินค้า
        public int iProductUnit;                    //หน่วยสินค้า
        public decimal fProductAmount;              //จำนวนสินค้า
    }
    /// <summary>
    /// A zone as shown on the table map. Tables point to it through their iZoneID.
    /// </summary>
    public class POSData_TableZoneInfo
    {
        public int iZoneID;                     //รหัสโซน
        public string szZoneName;               //ชื่อโซน
    }
    public class POSData_TableInfo
    {
        public int iTableID;                        //รหัสโต๊ะ
        public int iZoneID;                         //รหัสโซน
        public string szTableName;                  //ชื่อโต๊ะ
        public int iCapacity;                       //ความจุ จำนวนที่นั่ง
        public int iStatusID;                       //สถานะโต๊ะ
        public int iOrdering;                       //ลำดับการเรียง
    }
    /// <summary>
    /// Each table's iZoneID is matched against the zones in xListZoneInfo. Both lists are null
    /// until assigned.
    /// </summary>
    public class POSData_CurrentTableInfo
    {
        public List<POSData_TableZoneInfo> xListZoneInfo;
        public List<POSData_TableInfo> xListTableInfo;
    }
    public class POSData_CurrentQueueInfo
    {
        public int iTransactionID;               //รหัสTransaction
        public int iComputerID;                  //รหัสเครื่อง
        public string szQueueName;               //ชื่อควิว
        public int iCustQty;                     //จำนวนลูกค้า
    }
    /// <summary>
    /// An open bill with its ordered lines. As with stock documents, the lines carry no transaction
    /// key and belong to the bill only through this wrapper.
    /// </summary>
    public class POSData_OrderTransactionInfo
    {
        public POSTable_OrderTransaction xTransaction;  //ข้อมูล Transaction
        public List<POSTable_OrderDetailInfo> xListOrderDetail; //ข้อมูล Order ที่สั่งอาหารมาแล้ว
    }
    public class POSTable_OrderTransaction
    {
        public int iTableID;            //รหัสโต๊ะ
        public String szTransName;      //ชื่อ transaction
        public String szOpenTime;       //เวลาเปิดบิล
        public String szOpenStaffBy;    //พนักงานเปิดบิล
        public decimal fTotalItemPrice; //ยอดรวมของอาหาร
        public decimal fTotalDiscount;  //ยอดรวมส่วนลด
        public decimal fGrandTotalPrice;//ยอดสุทธิ
        public int iCallForCheckBill;   //สถานะเรียกเช็คบิล
        public int iNoPrintBillDetail;  //สถานะปริ้นท์บิลหรือไม่ 0=ไม่ปริ้น, 1=ปริ้น
    }
    public class POSTable_OrderDetailInfo
    {
        public int iOrderID;                    //รหัส Order Detail
        public int iProductID;                  //รหัสสินค้า
        public String szProductName;            //ชื่อสินค้า
        public int iProductType;                //ประเภทสินค้า
        public int iOrderStatusID;              //สถานะ
        public int iSaleMode;                   //รูปแบบการคำนวณ 0=NONE, 1=VAT EXCLUDE, 2=NETTOTAL
        public decimal fItemQty;                //จำนวนสินค้า
        /// <summary>
        /// This is a line total, not a unit price. For example, 3 items at 50 each with a 10
        /// discount give 140.
        /// </summary>
        public decimal fItemPrice;              //ราคา รวมทุกชิ้น ชิ้นล่ะ * จำนวน - ค่า Discount ทันที
        public decimal fItemDiscount;            //ค่า Discount  
        public decimal fTotalPrice;              //ยอดรวมสุทธิ
        public String szOrderStaffBy;           //พนักงาน 
        public String szOrderTime;              //เวลาที่ Order
        public String szFinishTime;             //เวลาเสร็จ
        public int iOrderWaitMinTime;           //นาทีที่รอคอยเริ่มต้น
        public int iSeatID;                     //หมายเลขที่นั่ง
        public int iCourseID;                   //หมายเลขที่สั่ง
    }
    public class QueueData_QueueInfo
    {
        public int iQueueID;                    //รหัส queue
        public int iQueueIndex;                 //ลำดับ queue(ที่คนรอ)
        public int iQueueGroupID;               //รหัสประเภท queue
        public string szQueueName;              //ชื่อคิว
        public string szCustomerName;           //ชื่อลูกค้า
        public int iCustomerQty;                //จำนวนลูกค้า
        public string szStartQueueDate;         //วันและเวลาที่เข้าคิว
        public int iWaitQueueMinTime;           //นาทีที่รอคอยเริ่มต้น
        public int iWaitQueueCurrentOfGroup;    //นาทีที่ต้องเข้าคิวเรียก pager ของ queue group
        public int iHasPreOrderList;            //สถานะแสดงปุ่ม order list
    }
    /// <summary>
    /// Each of the four queue groups A to D has its own set of fields for the queue being called. A
    /// further group would need new fields, not a new list entry.
    /// </summary>
    public class QueueData_QueueDisplay
    {
        public List<QueueData_QueueInfo> xListQueueInfo;  //ข้อมูล คิวที่กำลังรอ เรียง้จากมากไปน้อย   
        public string szCurQueueGroupA;         //คิวกำลังเรียก ประเภท A
        public string szCurQueueCustomerA;      //ชื่อลูกค้ากำลังเรียก ประเภท A
        public string szCurQueueDateA;          //วันที่สั่งของคิว ประเภท A
        public string szCurQueueGroupB;         //คิวกำลังเรียก ประเภท B
        public string szCurQueueCustomerB;      //ชื่อลูกค้ากำลังเรียก ประเภท B
        public string szCurQueueDateB;          //วันที่สั่งของคิว ประเภท B
        public string szCurQueueGroupC;         //คิวกำลังเรียก ประเภท C
        public string szCurQueueCustomerC;      //ชื่อลูกค้ากำลังเรียก ประเภท C
        public string szCurQueueDateC;          //วันที่สั่งของคิว ประเภท C
        public string szCurQueueGroupD;         //คิวกำลังเรียก ประเภท D
        public string szCurQueueCustomerD;      //ชื่อลูกค้ากำลังเรียก ประเภท D
        public string szCurQueueDateD;          //วันที่สั่งของคิว ประเภท D
        public int iTotalChkBillAmount;         //ยอดรวม  ที่ call for เช็คบิล
        public int iAlmostFinishAmount;         //ยอดรวม Almost Finsh
    }
    /// <summary>
    /// Codes that a new bill gets in OrderTransactionFront: sale mode 1 (eat here) and transaction
    /// status 1, a bill still open.
    /// </summary>
    public static class POSData_ModuleProgram
    {
        public enum SaleMode
        {
            Normal = 1
        }

        public enum TransactionStatus
        {
            NotComplete = 1
        }
    }
    /// <summary>
    /// Product types (Products.ProductSet, OrderDetailFront.ProductSetType) of comment lines.
    /// </summary>
    public enum MPOSOrderProductSetType
    {
        Comment = 14,
        CommentWithPrice = 15
    }
    /// <summary>
    /// OrderDetailFront.ProductSetType of a comment line: a comment product (ProductSet 14).
    /// </summary>
    public enum ProductSetType
    {
        ProductSetType_Detail = 14
    }
    /// <summary>
    /// OrderDetailFront.PrintStatus: 1 once the line is printed.
    /// </summary>
    public enum OrderPrintStatus
    {
        OrderPrintStatus_NotPrinted = 0
    }
    /// <summary>
    /// KDSTransactionDetailFront.KDSStatus (KDSStatus.KDSStatusID).
    /// </summary>
    public enum KDSStatusID
    {
        New = 0,
        Preparing = 1,
        Finish = 2
    }
    /// <summary>
    /// Printers.PrinterTypeID.
    /// </summary>
    public enum PrinterPropertyType
    {
        LongBillPrinterType = 3
    }
    public enum POS_ERROR_CHECK
    {
        OK = 0
    }
    public class QueueSignage_QueueData
    {
        public eQueueSignaneCmdType iCmdType;       //คำสั่ง ประเภท
        public QueueData_QueueDisplay xQueueData;   //ข้อมูลที่แสดงบน Queeu signage
    }
    public class QueueSignage_CallQueue
    {
        public eQueueSignaneCmdType iCmdType;       //คำสั่ง ประเภท
        public string szQueueName;                  //ชื่อ Queue เสียงเรียกว่า ขออนุญาตให้ หมายเลข szQueueName ค่ะ
    }
    public class POSData_ReasonItem
    {
        public int iReasonID;
        public String szReasonName;
    }
    public class POSData_MoveMenu
    {
        /// <summary>
        /// This is an int, so moves are in whole items, while order lines hold decimal quantities.
        /// </summary>
        public int iMoveItemQty;
        public int iMoveProductID;
    }
    /// <summary>
    /// A reason can be given as ids from the reason list, as free text, or both.
    /// </summary>
    public class POSTable_MoveMenuData
    {
        public List<POSData_MoveMenu> xListMoveMenuData;
        public List<int> iListReasonID;
        public String szReasonText;
    }
    public class POSData_OutOfProduct
    {
        /// <summary>
        /// This is a whole-number quantity, like the one in POSData_MoveMenu.
        /// </summary>
        public int iItemQty;
        public int iProductID;
    }
    public class Question_GroupData
    {
        public int iQGroupID;
        public String szQuestionName;
    }
    /// <summary>
    /// One answer to a question. It can hold an option id, a numeric value and text at the same
    /// time; which of them are read is left to the caller.
    /// </summary>
    public class Question_AnswerData
    {
        public int iQuestionID;
        public int iQGroupID;
        public int iAnsOptionID;
        public decimal fAnsValue;
        public String szAnsText;
    }
    public class KDS_DisplayData
    {
        public String szTransName;                  //ชื่อ transaction
        public String szQueueName;                  //ชื่อควิว
        public int iKdsStatusID;                    //สถานะ bar kds
        public string szKdsStatusName;              //ชื่อ status bar kds
        public String szStartDateTime;              //วันเริ่มต้นต้น
        public String szFinishDateTime;             //วันเสร็จ
        public int iMinuteTimeAfterPickup;          //หน่วยวินาทีหลังจาก pickup ->ส่งเป็น หน่วยนาที
    }
    public class MemberData
    {
        public int iMemberID;                   //รหัสสมาชิก
        public int iMemberGroupID;              //รหัสกลุ่มสมาชิก
        public String szMemberGroupName;        //ชื่อกลุ่มสมาชิก
        public String szMemberCode;             //รหัสสมาชิก ใช้เป็นรหัสสแกนบาร์โค้ด
        public String szMemberPassword;         //รหัสผ่านสมาชิก
        public int iMemberGender;               //เพศสมาชิก
        public String szMemberFirstName;        //ชื่อ
        public String szMemberLastName;         //นามสกุล
        public String szMemberFullName;         //ชื่อ-นามสกุล
        public String szMemberAddress1;         //ที่อยู่ 1
        public String szMemberAddress2;         //ที่อยู่ 2
        public String szMemberCity;             //เมือง/อำเภอ
        public int iMemberProvinceID;           //ไว้เชื่อม Table
        public String szMemberProvinceName;
        public String szMemberZipCode;          //รหัสไปรษณีย์
        public String szMemberPhone;            //เบอร์โทรศัพท์
        public String szMemberMobile;           //เบอร์โทรศัพท์มือถือ
        public String szMemberFax;              //เบอร์ fax
        public String szMemberEmail;            //email
        public String szMemberAdditional;       //ข้อมูลอื่นๆ
        public String szMemberBirthday;         //วันเกิด
        public String szMemberExpiration;       //วันหมดอายุ
        public String szMemberImageFileName;    //รูปสมาชิก
        public decimal fTotalPoint;             //จำนวน point ของ member
        public String szUpdatePoint;            //วันหมดอายุ point member
    }
    public class ProfileMerchantData
    {
        public int iMerchantID;                 //รหัสหลัก Merchant
        public string szMerchantCode;           //รหัส Code merchant ถ้าไม่มีให้ส่ง String.Empty
        public string szMerchantName;           //ชื่อ Merchant
        public string szMerchantLicense;        //License Merchant
        public string szMerchantPassword;       //รหัสผ่าน Setting
    }
    /// <summary>
    /// A brand belongs to a merchant through iMerchantID.
    /// </summary>
    public class ProfileBrandData
    {
        public int iBrandID;                    //รหัสหลัก Brand
        public int iMerchantID;                 //รหัสหลัก Merchant
        public string szBrandCode;              //รหัส Brand ถ้าไม่มีให้ส่ง String.Empty
        public string szBrandName;              //ชื่อ Brand
    }
    /// <summary>
    /// A shop belongs to a brand through iBrandID, giving the chain merchant, then brand, then
    /// shop.
    /// </summary>
    public class ProfileShopData
    {
        public int iShopID;                     //รหัสหลัก Shop
        public int iBrandID;                    //รหัสหลัก Brand
        public string szShopCode;               //รหัส Shop ถ้าไม่มีให้ส่ง String.Empty
        /// <summary>
        /// The code fields in these three profile types carry String.Empty rather than null when
        /// there is no code.
        /// </summary>
        public string szShopName;               //ชื่อ Shop
    }
    public class RegisterDevice
    {
        public string szRegisterServiceUrl;     //URL ของ Service
        public string szRegisterMessage;        //ข้อความชั่วคราว
        public string szSoftwareExpireDate;     //วันที่หมดอายุ CDS
        public string szLockExpireDate;         //วันที่หมดอายุ Lock Program
        public string szSoftwareVersion;        //รุ่นกล่อง
        public string szSoftwareDownloadUrl;    //URL สำหรับดาวน์โหลดกล่อง
    }
    public class clsBuffetWeekType
    {
        public int iTimeMin;
        public int iAlertAlmostFinish;
    }
}
