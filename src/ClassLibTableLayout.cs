/*
 * Reads a table-layout profile from an XML file and turns it into plain data objects: layout
 * settings, table-object display settings, and a single zone with its table objects. Each value is
 * read from a named section and entry, with a default passed for every read. The classes below are
 * field-only holders. Some of their members, such as images, status and time settings, are not
 * filled by this loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using POSMySQL.POSControl;
using System.Collections;
using AMS.Profile;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Drawing;

namespace WebService_mPOS
{
    /// <summary>
    /// Has no instance state. It only offers the static loader.
    /// </summary>
    public class ClassLibTableLayout
    {
        /// <summary>
        /// This builds the layout for a single zone, ID 0 "All Zones", from the XML profile file.
        /// Any exception is logged and returns null, so callers must check for null. The
        /// connection and dbFunc are created but not used by the reading below.
        /// </summary>
        public static TaleLayoutDataInfo GetTableLayoutInfo(int iShopID)
        {
            LogInfo.WriteLogInfo("+ GetTableLayoutInfo : iShopID=" + iShopID);
            MySql.Data.MySqlClient.MySqlConnection conn = ClassLibPOS.GetDatabaseConnection();
            CDBUtil dbFunc = new CDBUtil();
            try
            {
                AMS.Profile.Profile profilePam = new AMS.Profile.Xml();
                string szPath = Path.GetDirectoryName((Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase)));
                string szLayoutFile = szPath + "\\Resources\\Shop\\FrontLayout\\pRoMiSeFrontLayout.xml";
                // Dropping the first six characters removes the "file:\" prefix that CodeBase
                // leaves, so the profile gets a plain file path.
                szLayoutFile = szLayoutFile.Remove(0, 6);
                profilePam.Name = szLayoutFile;
                TaleLayoutDataInfo xLayoutInfo = new TaleLayoutDataInfo();
                xLayoutInfo.szPathLayoutFile = szLayoutFile;
                // Layout Setting
                clsLayoutSetting xLayoutSetting = new clsLayoutSetting();
                string szSecLayoutSetting = "LayoutSetting";
                // Colors are stored as ARGB integers. The default is white's ARGB value, used when
                // the entry is absent.
                xLayoutSetting.clLayoutBkColor = Color.FromArgb(profilePam.GetValue(szSecLayoutSetting, "LayoutBackColor", Color.White.ToArgb()));
                xLayoutSetting.iTableClickAction = profilePam.GetValue(szSecLayoutSetting, "TableClickAction", 0);
                // Flags are stored as integers, and only 1 counts as true. Any other stored number
                // gives false.
                xLayoutSetting.bShowTableInfoToolTip = (profilePam.GetValue(szSecLayoutSetting, "ShowTableInfoToolTip", 1)) == 1 ? true : false;
                // Setting Table Object::
                clsTableObjSetting xTableObjSetting = new clsTableObjSetting();
                szSecLayoutSetting = "TableObjSetting";
                xTableObjSetting.xFontTblObjName = new clsFontFormat();
                xTableObjSetting.xFontTblObjName.szFontName = profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontName", "Tahoma");
                xTableObjSetting.xFontTblObjName.iFontSize = profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontSize", 14);
                xTableObjSetting.xFontTblObjName.clFontColor = Color.FromArgb(profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontColor", Color.Black.ToArgb()));
                xTableObjSetting.xFontTblObjName.bFontBold = (profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontBold", 1) == 1) ? true : false;
                xTableObjSetting.xFontTblObjName.bFontItalic = (profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontItalic", 0) == 1) ? true : false;
                xTableObjSetting.xFontTblObjName.bFontUnderline = (profilePam.GetValue(szSecLayoutSetting, "TableObjNameFontUnderline", 0) == 1) ? true : false;
                xTableObjSetting.clDimTblObjName = Color.FromArgb(profilePam.GetValue(szSecLayoutSetting, "TableObjNameDimColor", Color.Gray.ToArgb()));
                xTableObjSetting.bShowBkClTblObjTimeStatus = (profilePam.GetValue(szSecLayoutSetting, "TableObjTimeStatusShowBkColor", 0) == 1) ? true : false;
                xTableObjSetting.iOpacityBkClTblObjTimeStatus = profilePam.GetValue(szSecLayoutSetting, "TableObjTimeStatusOpacityBkColor", 50);
                xTableObjSetting.iRadiusBkClTblObjTimeStatus = profilePam.GetValue(szSecLayoutSetting, "TableObjTimeStatusRadiusBkColor", 10);
                xTableObjSetting.bShowClBorderTblObjTimeStatus = (profilePam.GetValue(szSecLayoutSetting, "TableObjTimeStatusShowClBorder", 1) == 1) ? true : false;
                xTableObjSetting.clBorderTblObjTimeStatus = Color.FromArgb(profilePam.GetValue(szSecLayoutSetting, "TableObjTimeStatusBorderColor", Color.DarkBlue.ToArgb()));

                // Setting Zone of Table
                clsZoneInfo xTableZoneInfo = new clsZoneInfo();

                xTableZoneInfo.iZoneID = 0;
                xTableZoneInfo.szZoneName = "All Zones";
                // Zone IDs are padded to two digits, so zone 0 reads entry "Zone_00" and section
                // "PropTableObj_Zone_00".
                xTableZoneInfo.szBkZoneFileName = profilePam.GetValue("BkZone", "Zone_" + xTableZoneInfo.iZoneID.ToString("00"), "");
                int iTotalTableObject = profilePam.GetValue("PropTableObj_Zone_" + xTableZoneInfo.iZoneID.ToString("00"), "TotalTableIndex", 0);
                xTableZoneInfo.iTotalTableObj = iTotalTableObject;
                // With no objects, both collections are created empty rather than left null, so
                // callers can iterate without null checks.
                if (iTotalTableObject == 0)
                {
                    xTableZoneInfo.iAryDbTableID = new int[0];
                    xTableZoneInfo.xAryTableObjInfo = new ArrayList(0);
                }
                else
                {
                    // Local IDs run 1..n in read order. They are separate from the database table
                    // ID read from the file.
                    int iLocalTableID = 1;
                    xTableZoneInfo.iAryDbTableID = new int[iTotalTableObject];
                    xTableZoneInfo.xAryTableObjInfo = new ArrayList();

                    for (int iIndexTblObj = 0; iIndexTblObj < iTotalTableObject; iIndexTblObj++)
                    {
                        // The index in the section name is 1-based and not padded. Loop index 0
                        // reads "PropTableObj_Zone_00_Index_1", and index 9 reads "..._Index_10".
                        szSecLayoutSetting = "PropTableObj_Zone_" + xTableZoneInfo.iZoneID.ToString("00") + "_Index_" + (iIndexTblObj + 1);
                        clsTableObjProp xTblObjProp = new clsTableObjProp();
                        xTblObjProp.iTableID = iLocalTableID++;
                        xTblObjProp.iLocation_X = profilePam.GetValue(szSecLayoutSetting, "Location_X", 0);
                        xTblObjProp.iLocation_Y = profilePam.GetValue(szSecLayoutSetting, "Location_Y", 0);
                        xTblObjProp.iSize_Width = profilePam.GetValue(szSecLayoutSetting, "Size_Width", 10);
                        xTblObjProp.iSize_Height = profilePam.GetValue(szSecLayoutSetting, "Size_Height", 10);
                        xTblObjProp.eImageMode = profilePam.GetValue(szSecLayoutSetting, "ImageMode", 0);
                        // A missing BackColor gives Color.FromArgb(0), which is black with zero
                        // alpha, so it is fully transparent.
                        xTblObjProp.clBackColor = Color.FromArgb(profilePam.GetValue(szSecLayoutSetting, "BackColor", 0));
                        xTblObjProp.iTableObjID = profilePam.GetValue(szSecLayoutSetting, "TableObjID", 0);
                        xTblObjProp.iDbTableID = profilePam.GetValue(szSecLayoutSetting, "DbTableID", 0);
                        // iAryDbTableID is filled in parallel with xAryTableObjInfo, so position i
                        // in both refers to the same table object.
                        xTableZoneInfo.iAryDbTableID[iIndexTblObj] = xTblObjProp.iDbTableID;
                        // The display name comes from a separate section keyed by TableObjID. For
                        // example, TableObjID 3 reads "TableObj_03", and a missing name gives "".
                        xTblObjProp.szTableObjName = profilePam.GetValue("TableObj_" + xTblObjProp.iTableObjID.ToString("00"), "TableObjName", "");
                        xTblObjProp.bFixImageSize = (profilePam.GetValue(szSecLayoutSetting, "FixImageSize", 1) == 1) ? true : false;
                        xTblObjProp.iZoneID = xTableZoneInfo.iZoneID;

                        xTableZoneInfo.xAryTableObjInfo.Add(xTblObjProp);
                    }
                }
                xLayoutInfo.xLayoutSetting = xLayoutSetting;
                xLayoutInfo.xTableObjSetting = xTableObjSetting;
                xLayoutInfo.xListZoneInfo = new List<clsZoneInfo>();
                xLayoutInfo.xListZoneInfo.Add(xTableZoneInfo);

                return xLayoutInfo;
            }
            catch (Exception exp)
            {
                LogInfo.WriteLogInfo("- Error!...GetTableLayoutInfo\r\n" + exp);
                return null;
            }
            finally
            {
                // This runs on both the success path and the error path, so the connection is
                // closed even when null is returned.
                dbFunc.CloseConnection(conn);
            }
        }


    }

    /// <summary>
    /// Result of GetTableLayoutInfo. The list holds one zone, the "All Zones" entry.
    /// </summary>
    public class TaleLayoutDataInfo
    {
        public string szPathLayoutFile;
        public clsLayoutSetting xLayoutSetting;
        public clsTableObjSetting xTableObjSetting;
        public List<clsZoneInfo> xListZoneInfo;
    }

    #region :: Layout ::

    /// <summary>
    /// iTotalTableObj, iAryDbTableID and xAryTableObjInfo agree in count when filled by the loader.
    /// The ArrayList holds clsTableObjProp items.
    /// </summary>
    public class clsZoneInfo
    {
        public int iZoneID;
        public string szZoneName;
        public Color clBackColor;
        public Image imgBkZone;
        public string szBkZoneFileName;
        public int iTotalTableObj;
        public int[] iAryDbTableID;
        public ArrayList xAryTableObjInfo;
    }

    public class clsFontFormat
    {
        public string szFontName;
        public int iFontSize;
        public Color clFontColor;
        public bool bFontBold;
        public bool bFontItalic;
        public bool bFontUnderline;
    }

    public class clsLayoutSetting
    {
        public Image imgLayoutBkImage;
        public Color clLayoutBkColor;
        public int iTableClickAction;
        public bool bShowTableInfoToolTip;
    }

    public class clsTableObjSetting
    {
        // >> :: table name ::
        public clsFontFormat xFontTblObjName;
        public Color clDimTblObjName;
        // << :: table name ::
        // >> :: table status time ::
        public bool bShowBkClTblObjTimeStatus;
        public int iOpacityBkClTblObjTimeStatus;
        public int iRadiusBkClTblObjTimeStatus;
        public bool bShowClBorderTblObjTimeStatus;
        public Color clBorderTblObjTimeStatus;
        // << :: table status time ::
    }

    /// <summary>
    /// Holds four end values, each with a color, plus a fifth color with no end value. Nothing in
    /// this code fills it.
    /// </summary>
    public class clsTableTimeSetting
    {
        public int iTimeEnd1;
        public Color clTableTime1;
        public int iTimeEnd2;
        public Color clTableTime2;
        public int iTimeEnd3;
        public Color clTableTime3;
        public int iTimeEnd4;
        public Color clTableTime4;
        public Color clTableTime5;
        public clsFontFormat xFontTblTime;
        public int iTimeHeight;
        public bool bTimeBorder;
    }

    /// <summary>
    /// Holds per-table runtime status. The layout loader does not create or fill it.
    /// </summary>
    public class clsFrontTblStatus
    {
        public int iDbTableID;
        public int iTblStatusID;
        public DateTime dtOpenTime;
        public TimeSpan dtTableTime;
        public int iCustomerAmount;
    }

    /// <summary>
    /// The loader sets position, size, names, IDs, image mode, back color and fixed-size flag. The
    /// status, opacity, radius, border and image fields keep their defaults.
    /// </summary>
    public class clsTableObjProp
    {
        // :: Table Property Info ::
        public int iTableID;
        public string szTableObjName;
        public int iLocation_X;
        public int iLocation_Y;
        public int iSize_Width;
        public int iSize_Height;
        public int iTableObjID;
        public int iZoneID;
        public int iStatusID;

        // >> :: Table Style ::
        public bool bFixImageSize;
        /// <summary>
        /// Holds the raw integer read from the profile's ImageMode entry, not an enum.
        /// </summary>
        public int eImageMode;
        public Color clBackColor;
        public int iOpacityBkColor;
        public int iRadiusBkColor;
        public bool bShowClBorder;
        public Color clBorderColor;
        public Image[] imgAryTableObj;
        // << :: Table Style ::

        // >> :: database info ::
        public int iDbTableID;
        // << :: database info ::
    }
    #endregion

}
