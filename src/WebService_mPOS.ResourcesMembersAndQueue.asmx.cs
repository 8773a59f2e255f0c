/*
 * Exposes web methods, each returning a JSON or plain string, for mobile order and queue devices.
 * They cover out-of-stock product IDs, zipped image and layout resources, member lookup and member
 * assignment on front transactions, and queue creation, display, calling and table assignment.
 * Each database-backed method opens its own MySQL connection through ClassLibPOS and closes it
 * through both CDBUtil and the connection before returning. The resource methods locate a
 * Resources folder in the parent of the assembly's folder, build a timestamped zip there and
 * return its name. A client downloads that file and then passes the name back to
 * WSiOrder_JSON_DeleteZipResource to remove it. Queue methods keep no state: they forward to
 * ClassLibTableQueue and only shape its result into a response string.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using POSTypeClass;
using Ionic.Zip;
using WebManageTransaction;
using System.Data;

namespace WebService_mPOS
{
    public partial class WebService_mPOS : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns a JSON array of out-of-stock product IDs, e.g. "[12,40]", or "[]" when nothing
        /// matches. The program property read first picks the source table. There is no catch here,
        /// so a database error reaches the caller after the finally block has closed the
        /// connection.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetOutOfProduct(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetOutOfProduct : iShopID={0}, szDeviceCode={1}", iShopID, szDeviceCode));
            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();
            string szSQL = "";
            List<int> iProductIDList = new List<int>();

            try
            {
                // Zero selects the IsOutOfStock flag on Products, which is not filtered by shop.
                // Any other value selects per-shop stock counts from OutOfStockProduct.
                int iKeepBackProductQty = ClassLibPOS.GetProgramPropertyInt(myConnect, objCDb, iShopID, 0, 95);

                if (iKeepBackProductQty == 0)
                {
                    // Deleted rows are excluded, and ordering by ProductID keeps the returned
                    // array sorted ascending.
                    szSQL = "SELECT ProductID FROM Products WHERE Deleted=0 AND IsOutOfStock>0 ORDER BY ProductID";
                    DataTable dt = objCDb.List(szSQL, myConnect);
                    // int.Parse reads the string form of the first column, so a value that is not
                    // an integer throws and ends the call.
                    for (int i = 0; i < dt.Rows.Count; i++)
                        iProductIDList.Add(int.Parse(dt.Rows[i][0].ToString()));
                }
                else
                {
                    // A product counts as out of stock once its CurrentStock for this shop is zero
                    // or negative.
                    szSQL = "SELECT ProductID FROM OutOfStockProduct WHERE ShopID={0} AND CurrentStock<=0";
                    szSQL = string.Format(szSQL, iShopID);
                    DataTable dt = objCDb.List(szSQL, myConnect);
                    for (int i = 0; i < dt.Rows.Count; i++)
                        iProductIDList.Add(int.Parse(dt.Rows[i][0].ToString()));
                }
            }
            finally
            {
                // Runs whether or not the query succeeded, so the connection is released even when
                // an exception escapes.
                objCDb.CloseConnection(myConnect);
                myConnect.Close();
            }

            return JsonConvert.SerializeObject(iProductIDList);
        }

        /// <summary>
        /// Builds a zip of shop resources chosen by iResourceType and returns a WS_ResultInfo with
        /// the zip file name in szResultData and its full server path in szExtraString. Type 0
        /// packs default images, welcome images, front layout and menu images. Type 1 packs menu
        /// images only and type 2 the front layout only. Any other value still saves a zip, but
        /// with no entries. Each menu image is written in three sizes.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_PrepareDownloadZipResource(int iShopID, int iComputerID, int iResourceType, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_PrepareDownloadZipResource : iShopID={0}, iComputerID={1}, iResourceType={2}, szDeviceCode={3}", iShopID, iComputerID, iResourceType, szDeviceCode));

            // CodeBase is a file URI. The two GetDirectoryName calls climb from the assembly file
            // to the parent of its folder, and Resources is appended there; for an assembly under
            // site\bin this gives site\Resources.
            string szResDir = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)) + @"\Resources";
            // Remove(0, 6) drops the leading URI-scheme characters left over from CodeBase, so
            // GetFullPath receives a plain file-system path.
            szResDir = Path.GetFullPath(szResDir.Remove(0, 6));
            string szDefaultImagePath = szResDir + @"\Shop\DefaultImage";
            string szFrontLayoutPath = szResDir + @"\Shop\FrontLayout";
            string szMenuImagePath = szResDir + @"\Shop\MenuImage";
            string szWelcomeImagePath = szResDir + @"\Shop\WelcomeImage";
            // The temp folder name carries the computer ID padded to two digits, the year (four
            // digits despite the "00" format), month and day, and the time. For example, computer
            // 3 at 09:05:07 gives TmpMenuImg_Comp03_<yyyyMMdd>_090507, so calls from different
            // computer IDs use different folders.
            string szTmpFolderImagePath = string.Format(@"{0}\TmpMenuImg_Comp{1}_{2}{3}{4}_{5}{6}{7}",
                szResDir, iComputerID.ToString("00"),
                DateTime.Today.Year.ToString("00"), DateTime.Today.Month.ToString("00"), DateTime.Today.Day.ToString("00"),
                DateTime.Now.Hour.ToString("00"), DateTime.Now.Minute.ToString("00"), DateTime.Now.Second.ToString("00"));
            // This runs before the try block, so a failure here is not caught and is not turned
            // into an error result.
            Directory.CreateDirectory(szTmpFolderImagePath);
            // Uses the same pattern as the temp folder but reads the clock again, so the two
            // stamps can differ when a second boundary passes between them.
            string szZipFilePath = string.Format(@"{0}\Resources_CompID{1}_{2}{3}{4}_{5}{6}{7}.zip",
                szResDir, iComputerID.ToString("00"),
                DateTime.Today.Year.ToString("00"), DateTime.Today.Month.ToString("00"), DateTime.Today.Day.ToString("00"),
                DateTime.Now.Hour.ToString("00"), DateTime.Now.Minute.ToString("00"), DateTime.Now.Second.ToString("00"));

            WS_ResultInfo objResult = new WS_ResultInfo();
            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();

            try
            {
                // Entries are only queued by AddDirectory; the zip is written to disk when Save is
                // called, and the ZipFile is disposed at the end of the block.
                using (ZipFile zip = new ZipFile())
                {
                    // Only a full download (type 0) adds the default and welcome images.
                    if (iResourceType == 0)
                    {
                        if (Directory.Exists(szDefaultImagePath))
                        {
                            // The placeholder variants are created only when missing and are
                            // stored inside DefaultImage itself. They are therefore generated
                            // once, then reused and zipped on every later call.
                            string szNoneSourceImagePath = szDefaultImagePath + @"\NoneImage.jpg";
                            if (File.Exists(szNoneSourceImagePath))
                            {
                                string szNoneFrontImageFilePath = szDefaultImagePath + @"\NoneImage_F.jpg";
                                // The full-size variant is a byte-for-byte copy; only the medium
                                // and small variants are decoded and resized.
                                if (!File.Exists(szNoneFrontImageFilePath)) File.Copy(szNoneSourceImagePath, szNoneFrontImageFilePath);

                                string szNoneMediumImageFilePath = szDefaultImagePath + @"\NoneImage_M.jpg";
                                if (!File.Exists(szNoneMediumImageFilePath))
                                {
                                    // Reading the bytes into a MemoryStream first means the Bitmap
                                    // does not keep the source file open. The medium variant is
                                    // resized to 200 by 200 and saved in PNG format under the .jpg
                                    // name.
                                    using (Bitmap objSourceImage = new Bitmap(new MemoryStream(File.ReadAllBytes(szNoneSourceImagePath))))
                                    using (Bitmap objResizeImage = ClassLibAPI.ResizeImage(objSourceImage, 200, 200))
                                    using (FileStream objImageFile = File.Create(szNoneMediumImageFilePath)) objResizeImage.Save(objImageFile, System.Drawing.Imaging.ImageFormat.Png);
                                }

                                string szNoneSmallImageFilePath = szDefaultImagePath + @"\NoneImage_S.jpg";
                                if (!File.Exists(szNoneSmallImageFilePath))
                                {
                                    // Same steps as the medium variant, with a 100 by 100 target.
                                    using (Bitmap objSourceImage = new Bitmap(new MemoryStream(File.ReadAllBytes(szNoneSourceImagePath))))
                                    using (Bitmap objResizeImage = ClassLibAPI.ResizeImage(objSourceImage, 100, 100))
                                    using (FileStream objImageFile = File.Create(szNoneSmallImageFilePath)) objResizeImage.Save(objImageFile, System.Drawing.Imaging.ImageFormat.Png);
                                }
                            }

                            // Adds the whole folder under the entry path DefaultImage, including
                            // any placeholder variants just created.
                            zip.AddDirectory(szDefaultImagePath, "DefaultImage");
                        }

                        if (Directory.Exists(szWelcomeImagePath)) zip.AddDirectory(szWelcomeImagePath, "WelcomeImage");
                    }

                    // The front layout goes into a full download (0) and a layout-only request
                    // (2).
                    if (iResourceType == 0 || iResourceType == 2)
                    {
                        if (Directory.Exists(szFrontLayoutPath)) zip.AddDirectory(szFrontLayoutPath, "FrontLayout");
                    }

                    // Menu images go into a full download (0) and a menu-only request (1).
                    if (iResourceType == 0 || iResourceType == 1)
                    {
                        // Only active items with a non-blank image link are read. Column 0 is the
                        // ProductID used to name the output files; column 1 is the file name
                        // relative to the MenuImage folder.
                        string szSQL = "SELECT ProductID, MenuImageLink FROM MenuItem WHERE Activate=1 AND MenuImageLink IS NOT NULL AND TRIM(MenuImageLink) <> '' ";
                        DataTable dtbResourceFile = objCDb.List(szSQL, myConnect);
                        for (int i = 0; i < dtbResourceFile.Rows.Count; i++)
                        {
                            // A link that points to a missing file is skipped silently by the
                            // Exists check below, with no entry and no error.
                            string szMenuImgPath = szMenuImagePath + @"\" + dtbResourceFile.Rows[i][1];

                            if (File.Exists(szMenuImgPath))
                            {
                                // Output names are keyed by ProductID, so product 15 yields
                                // 15_F.jpg, 15_M.jpg and 15_S.jpg. File.Copy without overwrite
                                // throws when the target exists, so two active rows sharing a
                                // ProductID send the whole call to the catch block.
                                File.Copy(szMenuImgPath, szTmpFolderImagePath + @"\" + dtbResourceFile.Rows[i][0] + @"_F.jpg");

                                // The source is decoded once, and both resized variants are
                                // produced from that one bitmap.
                                using (Bitmap objSourceImage = new Bitmap(new MemoryStream(File.ReadAllBytes(szMenuImgPath))))
                                {
                                    using (Bitmap objResizeImage = ClassLibAPI.ResizeImage(objSourceImage, 200, 200))
                                    using (FileStream objImageFile = File.Create(szTmpFolderImagePath + @"\" + dtbResourceFile.Rows[i][0] + @"_M.jpg")) objResizeImage.Save(objImageFile, System.Drawing.Imaging.ImageFormat.Png);

                                    using (Bitmap objResizeImage = ClassLibAPI.ResizeImage(objSourceImage, 100, 100))
                                    using (FileStream objImageFile = File.Create(szTmpFolderImagePath + @"\" + dtbResourceFile.Rows[i][0] + @"_S.jpg")) objResizeImage.Save(objImageFile, System.Drawing.Imaging.ImageFormat.Png);
                                }
                            }
                        }

                        // The temp folder is added even when no image was copied into it.
                        zip.AddDirectory(szTmpFolderImagePath, "MenuImage");
                    }

                    // Save reads the added files now, which is why the temp folder is deleted only
                    // after this call.
                    zip.Save(szZipFilePath);

                    // Only the temp folder is removed. The zip stays under Resources until
                    // WSiOrder_JSON_DeleteZipResource is called with its name.
                    Directory.Delete(szTmpFolderImagePath, true);

                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    // The client gets the bare file name, which is the value the delete method
                    // expects back.
                    objResult.szResultData = Path.GetFileName(szZipFilePath);
                    objResult.szExtraString = szZipFilePath;

                    LogInfo.WriteLogInfo("+ Success WSiOrder_JSON_PrepareDownloadZipResource : " + szZipFilePath);
                }
            }
            catch (Exception exx)
            {
                // On any failure the temp folder is removed and the exception text is returned in
                // szResultData. A zip file that was already saved is left in place.
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_PrepareDownloadZipResource : " + exx);
                if (Directory.Exists(szTmpFolderImagePath)) Directory.Delete(szTmpFolderImagePath, true);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = exx.ToString();
            }

            // This sits after the try/catch rather than in a finally. Because the catch handles
            // every exception, it still runs on both paths.
            objCDb.CloseConnection(myConnect);
            myConnect.Close();
            return JsonConvert.SerializeObject(objResult);
        }

        /// <summary>
        /// Packs the same resource types into the same result fields as
        /// WSiOrder_JSON_PrepareDownloadZipResource, but creates no placeholder variants and does
        /// no resizing: each menu image is copied once under its ProductID.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_PrepareDownloadZipResourceV2(int iShopID, int iComputerID, int iResourceType, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_PrepareDownloadZipResourceV2 : iShopID={0}, iComputerID={1}, iResourceType={2}, szDeviceCode={3}", iShopID, iComputerID, iResourceType, szDeviceCode));

            string szResDir = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)) + @"\Resources";
            szResDir = Path.GetFullPath(szResDir.Remove(0, 6));
            string szDefaultImagePath = szResDir + @"\Shop\DefaultImage";
            string szFrontLayoutPath = szResDir + @"\Shop\FrontLayout";
            string szMenuImagePath = szResDir + @"\Shop\MenuImage";
            string szWelcomeImagePath = szResDir + @"\Shop\WelcomeImage";
            string szTmpFolderImagePath = string.Format(@"{0}\TmpMenuImg_Comp{1}_{2}{3}{4}_{5}{6}{7}",
                szResDir, iComputerID.ToString("00"),
                DateTime.Today.Year.ToString("00"), DateTime.Today.Month.ToString("00"), DateTime.Today.Day.ToString("00"),
                DateTime.Now.Hour.ToString("00"), DateTime.Now.Minute.ToString("00"), DateTime.Now.Second.ToString("00"));
            Directory.CreateDirectory(szTmpFolderImagePath);
            string szZipFilePath = string.Format(@"{0}\Resources_CompID{1}_{2}{3}{4}_{5}{6}{7}.zip",
                szResDir, iComputerID.ToString("00"),
                DateTime.Today.Year.ToString("00"), DateTime.Today.Month.ToString("00"), DateTime.Today.Day.ToString("00"),
                DateTime.Now.Hour.ToString("00"), DateTime.Now.Minute.ToString("00"), DateTime.Now.Second.ToString("00"));

            WS_ResultInfo objResult = new WS_ResultInfo();
            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Type 0 adds DefaultImage as it is on disk; no NoneImage variants are
                    // generated here.
                    if (iResourceType == 0)
                    {
                        if (Directory.Exists(szDefaultImagePath))
                        {
                            zip.AddDirectory(szDefaultImagePath, "DefaultImage");
                        }

                        if (Directory.Exists(szWelcomeImagePath)) zip.AddDirectory(szWelcomeImagePath, "WelcomeImage");
                    }

                    if (iResourceType == 0 || iResourceType == 2)
                    {
                        if (Directory.Exists(szFrontLayoutPath)) zip.AddDirectory(szFrontLayoutPath, "FrontLayout");
                    }

                    if (iResourceType == 0 || iResourceType == 1)
                    {
                        // Besides SQL NULL and blank links, this also excludes links whose trimmed
                        // text is the literal word NULL.
                        string szSQL = "SELECT ProductID, MenuImageLink FROM MenuItem WHERE Activate=1 AND MenuImageLink IS NOT NULL AND TRIM(MenuImageLink) <> '' AND TRIM(MenuImageLink) <> 'NULL'";
                        DataTable dtbResourceFile = objCDb.List(szSQL, myConnect);
                        for (int i = 0; i < dtbResourceFile.Rows.Count; i++)
                        {
                            string szMenuImgPath = szMenuImagePath + @"\" + dtbResourceFile.Rows[i][1];

                            if (File.Exists(szMenuImgPath))
                            {
                                // The copy is named by ProductID alone, with no extension, so
                                // product 15 becomes the entry MenuImage/15. As in the first
                                // version, a repeated ProductID makes File.Copy throw and the call
                                // fail.
                                File.Copy(szMenuImgPath, szTmpFolderImagePath + @"\" + dtbResourceFile.Rows[i][0]);
                            }
                        }

                        zip.AddDirectory(szTmpFolderImagePath, "MenuImage");
                    }

                    zip.Save(szZipFilePath);

                    // The temp folder is removed only after Save has read its files; the zip
                    // itself stays for download.
                    Directory.Delete(szTmpFolderImagePath, true);

                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = Path.GetFileName(szZipFilePath);
                    objResult.szExtraString = szZipFilePath;

                    LogInfo.WriteLogInfo("+ Success WSiOrder_JSON_PrepareDownloadZipResourceV2 : " + szZipFilePath);
                }
            }
            catch (Exception exx)
            {
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_PrepareDownloadZipResourceV2 : " + exx);
                // Same failure handling as the first version: the temp folder is removed and the
                // exception text is returned, while a zip already saved stays.
                if (Directory.Exists(szTmpFolderImagePath)) Directory.Delete(szTmpFolderImagePath, true);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = exx.ToString();
            }

            objCDb.CloseConnection(myConnect);
            myConnect.Close();
            return JsonConvert.SerializeObject(objResult);
        }

        /// <summary>
        /// Deletes a zip made by the prepare methods, given the file name they returned. It reports
        /// success only when the name resolves to an existing file directly inside the Resources
        /// folder. Any other name, including one for a missing file, yields ERROR with a "File not
        /// found" message.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_DeleteZipResource(string szZipResourceFileName, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_DeleteZipResource : szZipResourceFileName={0}, szDeviceCode={1}", szZipResourceFileName, szDeviceCode));

            string szResDir = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)) + @"\Resources";
            szResDir = Path.GetFullPath(szResDir.Remove(0, 6));
            string szZipFileFullPath = szResDir + Path.DirectorySeparatorChar + szZipResourceFileName;
            WS_ResultInfo objResult = new WS_ResultInfo();

            try
            {
                // Both sides go through GetFullPath and lose trailing separators, so the
                // comparison does not depend on slash style or a trailing slash.
                string szResFullDir = Path.GetFullPath(szResDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // A name containing separators or ".." resolves to a different parent and is
                // rejected. For example, "..\a.zip" resolves to the parent of Resources and
                // "sub\a.zip" to Resources\sub.
                string szZipFileDir = (Path.GetDirectoryName(Path.GetFullPath(szZipFileFullPath)) ?? "").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Compared case-insensitively, in line with Windows path matching.
                bool bIsInResDir = string.Equals(szZipFileDir, szResFullDir, StringComparison.OrdinalIgnoreCase);

                if (bIsInResDir && System.IO.File.Exists(szZipFileFullPath))
                {
                    System.IO.File.Delete(szZipFileFullPath);
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    LogInfo.WriteLogInfo("+ Success : Delete file complete = " + szZipFileFullPath);
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = "File not found : " + szZipFileFullPath;
                    LogInfo.WriteLogInfo("- Error : File not found = " + szZipFileFullPath);
                }
            }
            catch (Exception exx)
            {
                // An exception, such as one from a name GetFullPath rejects, reports -2 instead of
                // the ERROR value. Its text goes in szExtraString rather than szResultData.
                objResult.iResultID = -2;
                objResult.szExtraString = exx.ToString();
                LogInfo.WriteLogInfo("- Error Delete Zip File : " + exx);
            }

            return JsonConvert.SerializeObject(objResult);
        }

        /// <summary>
        /// Looks up a member by code and returns a WS_ResultInfo. On success, szResultData holds
        /// the member serialized as JSON, so the client must parse a second JSON document nested
        /// inside the first. A null lookup result is reported as ERROR with "Member not found".
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_GetMemberInfoFromMemberCode(string szMemberCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_GetMemberInfoFromMemberCode : szMemberCode={0}", szMemberCode));

            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();
            WS_ResultInfo objResult = new WS_ResultInfo();

            try
            {
                MemberData objMemberData = ClassLibMember.GetMemberDataFromMemberCode(myConnect, objCDb, szMemberCode);

                if (objMemberData == null)
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = "Member not found";
                    LogInfo.WriteLogInfo("- Fail GetMemberDataFromMemberCode : Member not found");
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = JsonConvert.SerializeObject(objMemberData);

                    LogInfo.WriteLogInfo("+ Success GetMemberDataFromMemberCode : " + objResult.szResultData);
                }

                // The connection is closed on each path before it returns, since neither path uses
                // a finally block.
                objCDb.CloseConnection(myConnect);
                myConnect.Close();
                return JsonConvert.SerializeObject(objResult);
            }
            catch (Exception exx)
            {
                objCDb.CloseConnection(myConnect);
                myConnect.Close();
                LogInfo.WriteLogInfo("- Error GetMemberDataFromMemberCode : " + exx);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = exx.ToString();
                return JsonConvert.SerializeObject(objResult);
            }
        }

        /// <summary>
        /// Attaches iMemberID to the front transaction identified by iToTransactionID and
        /// iToComputerID through POSWebManageTransaction. The call records the caller's shop,
        /// computer and staff IDs and the current time. A helper return of 0 means success; any
        /// other value returns ERROR with the helper's message.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_SetMemberIDToTransaction(int iMemberID, int iToTransactionID, int iToComputerID,
            int iFromShopID, int iFromStaffID, int iFromComputerID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_SetMemberIDToTransaction : iMemberID={0}, iToTransactionID={1}, iToComputerID={2}, iFromShopID={3}, iFromStaffID={4}, iFromComputerID={5}",
                iMemberID, iToTransactionID, iToComputerID, iFromShopID, iFromStaffID, iFromComputerID));
            string szSQL = "UPDATE OrderTransactionFront SET MemberDiscountID={2} WHERE TransactionID={0} AND ComputerID={1}";
            szSQL = string.Format(szSQL, iToTransactionID, iToComputerID, iMemberID);

            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();
            string szErrMsg = "";
            WS_ResultInfo objResult = new WS_ResultInfo();

            try
            {
                // szErrMsg is passed by ref and holds the helper's message when it reports
                // failure.
                int iUpdateResult = POSWebManageTransaction.Member_SetMemberToTransaction(objCDb, myConnect, DateTime.Now, iFromShopID, iFromComputerID, iFromStaffID,
                    iToTransactionID, iToComputerID, iMemberID, ref szErrMsg);

                if (iUpdateResult == 0)
                {
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = "";
                    LogInfo.WriteLogInfo("+ Success WSiOrder_JSON_SetMemberIDToTransaction");
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = szErrMsg;
                    LogInfo.WriteLogInfo("- Error WSiOrder_JSON_SetMemberIDToTransaction : " + szErrMsg);
                }

                objCDb.CloseConnection(myConnect);
                myConnect.Close();
                return JsonConvert.SerializeObject(objResult);
            }
            catch (Exception exx)
            {
                objCDb.CloseConnection(myConnect);
                myConnect.Close();
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_SetMemberIDToTransaction : " + exx);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = exx.ToString();
                return JsonConvert.SerializeObject(objResult);
            }
        }

        /// <summary>
        /// Removes the member from a front transaction in two steps. A direct UPDATE first sets
        /// MemberDiscountID to 0; then the same helper used for assignment is called with member ID
        /// 0.
        /// </summary>
        [WebMethod]
        public string WSiOrder_JSON_ClearMemberOfTransaction(int iToTransactionID, int iToComputerID,
            int iFromShopID, int iFromStaffID, int iFromComputerID)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiOrder_JSON_ClearMemberOfTransaction : iToTransactionID={0}, iToComputerID={1}, iFromShopID={2}, iFromStaffID={3}, iFromComputerID={4}",
                iToTransactionID, iToComputerID, iFromShopID, iFromStaffID, iFromComputerID));
            string szSQL = "UPDATE OrderTransactionFront SET MemberDiscountID=0 WHERE TransactionID={0} AND ComputerID={1}";
            szSQL = string.Format(szSQL, iToTransactionID, iToComputerID);

            string szErrMsg = "";
            WS_ResultInfo objResult = new WS_ResultInfo();

            MySqlConnection myConnect = ClassLibPOS.GetDatabaseConnection();
            CDBUtil objCDb = new CDBUtil();
            try
            {
                // The direct update runs first and is not undone if the helper then fails, so the
                // column can already be 0 when ERROR is returned.
                objCDb.sqlExecute(szSQL, myConnect);
                int iUpdateResult = POSWebManageTransaction.Member_SetMemberToTransaction(objCDb, myConnect, DateTime.Now, iFromShopID, iFromComputerID, iFromStaffID,
                    iToTransactionID, iToComputerID, 0, ref szErrMsg);

                if (iUpdateResult == 0)
                {
                    objResult.iResultID = (int)WS_ResultID.SUCCESS;
                    objResult.szResultData = "";
                    LogInfo.WriteLogInfo("+ Success WSiOrder_JSON_ClearMemberOfTransaction");
                }
                else
                {
                    objResult.iResultID = (int)WS_ResultID.ERROR;
                    objResult.szResultData = szErrMsg;
                    LogInfo.WriteLogInfo("- Error WSiOrder_JSON_ClearMemberOfTransaction : " + szErrMsg);
                }

                objCDb.CloseConnection(myConnect);
                myConnect.Close();
                return JsonConvert.SerializeObject(objResult);
            }
            catch (Exception exx)
            {
                LogInfo.WriteLogInfo("- Error WSiOrder_JSON_ClearMemberOfTransaction : " + exx);
                objCDb.CloseConnection(myConnect);
                objResult.iResultID = (int)WS_ResultID.ERROR;
                objResult.szResultData = exx.ToString();
                return JsonConvert.SerializeObject(objResult);
            }
        }

        /// <summary>
        /// Serializes ClassLibTableQueue's current queue list for the shop and group as a JSON
        /// array, passing iOrderBy through unchanged.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_GetCurrentQueueInfo(int iShopID, int iQueueGroupID, int iOrderBy, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GetCurretQueueInfo : iShopID={0}, iQueueGroupID={1}, iOrderBy={2}, szDeviceCode={3}",
                iShopID, iQueueGroupID, iOrderBy, szDeviceCode));

            List<QueueData_QueueInfo> objListQueueInfo = ClassLibTableQueue.GetCurrentQueueInfo(iShopID, iQueueGroupID, iOrderBy);
            return JsonConvert.SerializeObject(objListQueueInfo);
        }

        /// <summary>
        /// Serializes the shop's queue display without indentation.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_GetCurrentAllQueueDisplay(int iShopID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GetCurrentAllQueueDisplay : iShopID={0}, szDeviceCode={1}",
                iShopID, szDeviceCode));

            QueueData_QueueDisplay objQueueGroup = ClassLibTableQueue.GetCurrentAllQueueDisplay(iShopID);
            return JsonConvert.SerializeObject(objQueueGroup, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Differs from the version above only in also passing iComputerID to the library.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_GetCurrentAllQueueDisplayV2(int iShopID, int iComputerID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GetCurrentAllQueueDisplayV2 : iShopID={0}, iComputerID={1}, szDeviceCode={2}",
                iShopID, iComputerID, szDeviceCode));

            QueueData_QueueDisplay objQueueGroup = ClassLibTableQueue.GetCurrentAllQueueDisplayV2(iShopID, iComputerID);
            return JsonConvert.SerializeObject(objQueueGroup, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// The library returns a string, and serializing it again makes the response a quoted JSON
        /// string literal rather than raw text. This variant passes 0 where the printer variant
        /// passes iPrinterID.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CreateNewQueueAutoGroup(int iShopID, int iCustQty, string szCustName, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CreateNewQueueAutoGroup : iShopID={0}, iCustQty={1}, szCustName={2}, szDeviceCode={3}",
                iShopID, iCustQty, szCustName, szDeviceCode));

            string szQueueResult = ClassLibTableQueue.CreateNewQueueAutoGroup(iShopID, iCustQty, szCustName, 0);
            return JsonConvert.SerializeObject(szQueueResult);
        }

        [WebMethod]
        public string WSiQueue_JSON_CreateNewQueueAutoGroupWithSelectQueuePrinter(int iShopID, int iCustQty, string szCustName, int iPrinterID, string szDeviceCode)
        {
            // Logs under the CreateNewQueueAutoGroup name, so in the log this call differs from
            // the plain variant only by its iPrinterID field.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CreateNewQueueAutoGroup : iShopID={0}, iCustQty={1}, szCustName={2}, iPrinterID={3}, szDeviceCode={4}",
                iShopID, iCustQty, szCustName, iPrinterID, szDeviceCode));

            string szQueueResult = ClassLibTableQueue.CreateNewQueueAutoGroup(iShopID, iCustQty, szCustName, iPrinterID);
            return JsonConvert.SerializeObject(szQueueResult);
        }

        /// <summary>
        /// objQueueInfo is filled through ref and serialized without checking the library's
        /// outcome. A client therefore gets a default-valued object if the library leaves it
        /// unfilled.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_GenerateNewQueue(int iShopID, int iQueueGroupID, int iCustQty, string szCustName, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GenerateNewQueue : iShopID={0}, iQueueGroupID={1}, szCustName={2}, szDeviceCode={3}",
                iShopID, iQueueGroupID, szCustName, szDeviceCode));

            QueueData_QueueInfo objQueueInfo = new QueueData_QueueInfo();
            ClassLibTableQueue.GenerateNewQueue(iShopID, iQueueGroupID, iCustQty, szCustName, 0, ref objQueueInfo);
            return JsonConvert.SerializeObject(objQueueInfo);
        }

        [WebMethod]
        public string WSiQueue_JSON_GenerateNewQueueWithSelectQueuePrinter(int iShopID, int iQueueGroupID, int iCustQty, string szCustName, int iPrinterID, string szDeviceCode)
        {
            // Logged under the GenerateNewQueue name, told apart by the added iPrinterID field.
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_GenerateNewQueue : iShopID={0}, iQueueGroupID={1}, szCustName={2}, iPrinterID={3}, szDeviceCode={4}",
                iShopID, iQueueGroupID, szCustName, iPrinterID, szDeviceCode));

            QueueData_QueueInfo objQueueInfo = new QueueData_QueueInfo();
            ClassLibTableQueue.GenerateNewQueue(iShopID, iQueueGroupID, iCustQty, szCustName, iPrinterID, ref objQueueInfo);
            return JsonConvert.SerializeObject(objQueueInfo);
        }

        /// <summary>
        /// Wraps the library's call outcome in a WS_ResultInfo. The library's error text is
        /// returned only on failure; on success szResultData is left unset.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CallQueue(int iShopID, int iQueueID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CallQueue : iShopID={0}, iQueueID={1}, szDeviceCode={2}", iShopID, iQueueID, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();
            String szErrMsg = "";
            if (ClassLibTableQueue.CallQueue(iShopID, iQueueID, ref szErrMsg))
            {
                result.iResultID = (int)WS_ResultID.SUCCESS;
            }
            else
            {
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = szErrMsg;
            }

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same shape as WSiQueue_JSON_CallQueue, for cancelling the queue entry.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CancelQueue(int iShopID, int iQueueID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CancelQueue : iShopID={0}, iQueueID={1}, szDeviceCode={2}", iShopID, iQueueID, szDeviceCode));

            WS_ResultInfo result = new WS_ResultInfo();
            String szErrMsg = "";
            if (ClassLibTableQueue.CancelQueue(iShopID, iQueueID, ref szErrMsg))
            {
                result.iResultID = (int)WS_ResultID.SUCCESS;
            }
            else
            {
                result.iResultID = (int)WS_ResultID.ERROR;
                result.szResultData = szErrMsg;
            }

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// On a match this returns the queue's JSON. When the library reports no match it returns
        /// an empty string, not JSON, so clients must test for "" before parsing.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CheckQueueInfo(int iShopID, string szRefQueueCode, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CheckQueueInfo : iShopID={0}, szRefQueueCode={1}, szDeviceCode={2}",
                iShopID, szRefQueueCode, szDeviceCode));

            QueueData_QueueInfo objQueueInfo = new QueueData_QueueInfo();
            Boolean result = ClassLibTableQueue.CheckQueueInfo(iShopID, szRefQueueCode, ref objQueueInfo);
            if (result) return JsonConvert.SerializeObject(objQueueInfo);
            else return "";
        }

        /// <summary>
        /// Returns a plain "0" for success and "-1" for failure, instead of a WS_ResultInfo.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_SetTableIDFromQueueID(int iShopID, int iQueueID, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_SetTableIDFromQueueID : iShopID={0}, iQueueID={1}, TableID={2}, szDeviceCode={3}",
                iShopID, iQueueID, iTableID, szDeviceCode));

            Boolean result = ClassLibTableQueue.SetTableIDFromQueueID(iShopID, iQueueID, iTableID);
            if (result) return "0";
            else return "-1";
        }

        /// <summary>
        /// Same "0"/"-1" convention as the method above, keyed by the reference queue code instead
        /// of the queue ID.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_SetTableIDFromRefCode(int iShopID, string szRefQueueCode, int iTableID, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_SetTableIDFromRefCode : iShopID={0}, szRefQueueCode={1}, TableID={2}, szDeviceCode={3}",
                iShopID, szRefQueueCode, iTableID, szDeviceCode));

            Boolean result = ClassLibTableQueue.SetTableIDFromRefQueueCode(iShopID, szRefQueueCode, iTableID);
            if (result) return "0";
            else return "-1";
        }

        /// <summary>
        /// Calls the queue by reference code, with the same "0"/"-1" result strings.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CallQueueFromRefCode(int iShopID, string szRefQueueCode, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CallQueueFromRefCode : iShopID={0}, szRefQueueCode={1}, szDeviceCode={2}",
                iShopID, szRefQueueCode, szDeviceCode));

            Boolean result = ClassLibTableQueue.CallQueueFromRefCode(iShopID, szRefQueueCode);
            if (result) return "0";
            else return "-1";
        }

        /// <summary>
        /// Cancels by reference code, with the same "0"/"-1" result strings.
        /// </summary>
        [WebMethod]
        public string WSiQueue_JSON_CancelQueueFromRefCode(int iShopID, string szRefQueueCode, string szDeviceCode)
        {
            LogInfo.WriteLogInfo(string.Format("+ Call Method - WSiQueue_JSON_CancelQueueFromRefCode : iShopID={0}, szRefQueueCode={1}, szDeviceCode={2}",
                iShopID, szRefQueueCode, szDeviceCode));

            Boolean result = ClassLibTableQueue.CancelQueueFromRefCode(iShopID, szRefQueueCode);
            if (result) return "0";
            else return "-1";
        }
    }
}
