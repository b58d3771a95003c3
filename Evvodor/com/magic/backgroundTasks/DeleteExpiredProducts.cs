using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using evranex.com.magic.model;
using evranex.com.magic.vm;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.utils;

namespace evranex.com.magic.backgroundTasks
{
	/// <summary>
	/// A single shared instance is exposed through Instance, since the constructor is private.
	/// </summary>
	class DeleteExpiredProducts : BackgroundTask<DeleteExpiredProductsTaskVO>
	{
		// datamembers
		public static BackgroundTask<DeleteExpiredProductsTaskVO> Instance = new DeleteExpiredProducts();

		// Constructors
		private DeleteExpiredProducts()
		{

		}

		// Check for Expiry date
		protected override void Execute(BackgroundWorker worker, DoWorkEventArgs e)
		{
			DataSet dsProducts = DatabaseManager.Instance.FetchAllProducts();
			DataRowCollection drCProducts = dsProducts.Tables["Products"].Rows;

			string strID;
			string strSubExpiryDate;

			foreach (DataRow oDataRow in drCProducts)
			{
				// Each row is checked on its own; an exception here ends the loop for the
				// remaining products.
				strID = oDataRow["productId"].ToString();
				strSubExpiryDate = DecodeData(oDataRow["SubExpiryDate"].ToString());
				CheckForExpiryDateValidation(strID, strSubExpiryDate);
			}
		}

		// Decode the encoded date from DB
		private string DecodeData(string strData)
		{
			string strDecodedData = SecurityVM.Instance.ContentSecurer.DecryptString(strData);
			return strDecodedData;
		}

		// To get the formated date and time
		private DateTime GetFormatedDateTime(string strDateTime)
		{
			string strDate = strDateTime.Split(new char[] { ' ' })[0];
			string strTime = strDateTime.Split(new char[] { ' ' })[1];
			string[] strDateTemp = strDate.Split(new char[] { '-' });
			string[] strTimeTemp = strTime.Split(new char[] { ':' });

			DateTime dt;
			DateTime.TryParse(strDateTime, out dt);

			// Date parts are read as month-day-year, e.g. "03-15-2024 18:30:00" gives 15 March
			// 2024 18:30:00; a part that is not a number throws FormatException and a short string
			// throws IndexOutOfRangeException.
			DateTime dtAfterFormat = new DateTime(int.Parse(strDateTemp[2]), int.Parse(strDateTemp[0]), int.Parse(strDateTemp[1]),
				int.Parse(strTimeTemp[0]), int.Parse(strTimeTemp[1]), int.Parse(strTimeTemp[2]), DateTimeKind.Utc);
			return dtAfterFormat;
		}

		// Confirm for the Expired date of the product expires
		private bool ConfirmProductValidity(string strSysDate, string strSubExpiryDate)
		{
			bool isProductValid = true;

			DateTime dtSysDate = GetFormatedDateTime(strSysDate);
			DateTime dtSubExpiryDate = GetFormatedDateTime(strSubExpiryDate);

			// Get Time Difference
			TimeSpan ts = dtSysDate.Subtract(dtSubExpiryDate);

			// Check for date validity. True if the date is valid, false if otherwise
			if (ts.Seconds > 0 || ts.Minutes > 0 || ts.Hours > 0 || ts.Days > 0)
			{
				isProductValid = false;
			}

			return isProductValid;
		}

		// Delete the product if the date has expired
		private void DeleteProduct(string strID)
		{
			// A product is stored either as a zip package or as a folder; only the folder is
			// looked for when no zip exists.
			FileInfo fi = new FileInfo(_objData.ProductPath + "/" + strID + CommonUtil.ConcatenateString(".", "zip"));
			if (fi.Exists)
			{
				fi.Delete();
			}
			else
			{
				DirectoryInfo di = new DirectoryInfo(_objData.ProductPath + "\\" + strID);
				if (di.Exists)
				{
					// Files are set to Normal first so that read-only files do not make the
					// recursive delete fail.
					SetAttributesNormal(di);
					di.Delete(true);
				}
			}
		}

		// Set the Attributes value to Normal for each files 
		void SetAttributesNormal(DirectoryInfo objDirectory)
		{
			foreach (DirectoryInfo subDirectory in objDirectory.GetDirectories())
				SetAttributesNormal(subDirectory);

			foreach (FileInfo fileInfo in objDirectory.GetFiles())
				fileInfo.Attributes = FileAttributes.Normal;
		}
		// Check the expiry date for the product
		private void CheckForExpiryDateValidation(string strID, string strSubExpiryDate)
		{
			bool isProductValid = ConfirmProductValidity(_objData.SystemDate, strSubExpiryDate);

			if (!isProductValid)
			{

				// The package goes first, then the thumbnail, then the record; if a step throws,
				// the rest are skipped and the record remains.
				DeleteProduct(strID);
				//Delete thumbnail
				System.IO.File.Delete(_objData.ThumbnailPath + strID + CommonUtil.ConcatenateString(".", "png"));

				// Update the database to DB and delete the corresponding product
				DatabaseManager.Instance.DeleteProduct(int.Parse(strID));
			}
		}
	}
}
