/*
 * Builds a spreadsheet report of one venue's transaction amounts for each day in a date range and
 * converts it into a Report. GetPerDayProdTypeReport writes the date header row, then calls the
 * section printers in a fixed order: product types, levies, payment types, expense types, deposits
 * applied and deposits received. Each printer queries one amount per item per day through
 * getEffectiveDateAmount or getDateCreatedAmount and writes a row only when that item's amounts
 * sum to non-zero. The printers share the mRow/mCol cursor and the total fields, so each section
 * starts at the row where the previous one stopped.
 */
using System.Linq;

namespace TorteBex.Transactions
{
	public class ByProductTypePerDay
	{
		public ByProductTypePerDay()
		{
		}
		
		/// <summary>
		/// Sheet being filled; it is replaced on every call to GetPerDayProdTypeReport, so one
		/// instance can build several reports one after another.
		/// </summary>
		private ClosedXML mExcelView ;
		/// <summary>
		/// Write cursor shared by all print methods; column 1 holds row labels and the day columns
		/// start at 2.
		/// </summary>
		private int mCol = 1 ;
		private int mRow = 1 ;
		
		/// <summary>
		/// Grand totals for the two deposit rows; reset to zero at the start of each report.
		/// </summary>
		private decimal mDepositsAppliedTotals ;
		private decimal mDepositsReceivedTotals ;
		/// <summary>
		/// Per-section totals indexed by printed row, not by cache position; the extra slot from
		/// Count + 1 holds the section total written after the last printed item.
		/// </summary>
		private decimal[] mProductTypeTotals ;
		private decimal[] mLeviesTotals ;
		private decimal[] mPaymentTotals ;
		private decimal[] mExpenseTotals ;
		
		private System.DateTime mStartDate ;
		private System.DateTime mEndDate ;

		/// <summary>
		/// Writes row 1 as the date header, then lets each section append its rows below. Inactive
		/// product types are included only when pIncludeInActive is set, and pMainCategory selects
		/// how transactions are matched to product types.
		/// </summary>
		public Report GetPerDayProdTypeReport(System.DateTime pStartDate , System.DateTime pEndDate , bool pIncludeInActive, bool pMainCategory)
		{
			mExcelView = new ClosedXML("Departmental Per Day by Product Type");
			mStartDate = pStartDate ;
			mEndDate = pEndDate ;

			System.Collections.Generic.List<string> wFilterInfo = new System.Collections.Generic.List<string>{"Departmental values for Products (summarised daily by product type), Payments, Expenses and Deposits Applied and Received." + (pIncludeInActive ? " (InActive products included)":" (InActive products excluded)")};

			System.DateTime wDate = mStartDate;

			//TOTALS VARIABLE FOR EACH PRODUCT TYPE, ADDITONAL FOR LEVIES, PAYMENTS, DEPOSIT RECIEVED & DEPO AMT APPLIED AND EXPENSES
			mDepositsAppliedTotals  = mDepositsReceivedTotals = decimal.Zero;
			// Each array gets one slot per cached item plus one for the section total, because a
			// section can print at most Count item rows before its total row.
			if (GarletorUtils.GarletorCache.ProductTypes != null) { mProductTypeTotals = new decimal [GarletorUtils.GarletorCache.ProductTypes.Count + 1] ; }
			if (GarletorUtils.GarletorCache.Levies != null) { mLeviesTotals = new decimal [GarletorUtils.GarletorCache.Levies.Count + 1] ; }
			if (GarletorUtils.GarletorCache.PaymentTypes != null) { mPaymentTotals = new decimal [GarletorUtils.GarletorCache.PaymentTypes.Count + 1] ; }
			if (GarletorUtils.GarletorCache.ExpenseTypes != null) { mExpenseTotals = new decimal [GarletorUtils.GarletorCache.ExpenseTypes.Count + 1] ; }
			
			// Row 1 is the header and dates begin in column 2, leaving column 1 for the text
			// labels formatted below.
			mRow = 1;
			mCol=2;

			mExcelView.setRowFontBold(mRow);
			mExcelView.setColFontBold(1);
			mExcelView.setColFormat(1, "@");
			mExcelView.setColWidth(1, 22);
			
			// With 3 days the dates fill columns 2 to 4 and mCol ends at 5; if the start is after
			// the end, no date columns are written.
			while (wDate <= mEndDate)
			{
				printPerDayDate(wDate); 
				wDate = wDate.AddDays(1);
			}
	
			// Skips one column, so with 3 days column 5 stays empty and "Totals" lands in column
			// 6; every section writes its row totals at this same offset.
			mCol++;
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColFontBold(mCol);
			mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, "Totals");

			//PRINT PRODUCT TYPES
			printProductTypesPerDay(mStartDate, mEndDate, pIncludeInActive,pMainCategory); 

			//PRINT LEVIES
			printLevyPerDay(mStartDate, mEndDate, false) ; 

			//PRINT PAYMENT TYPES 
			printPaymentTypesPerDay(mStartDate,	mEndDate, false) ;  

			//PRINT EXPENSE TYPES
			printExpenseTypesPerDay(mStartDate, mEndDate, false) ;  

			//PRINT DEPOSITS APPLIED
			printDepositsAppliedPerDay(mStartDate, mEndDate);

			//PRINT DEPOSITS RECIEVED
			printDepositsReceivedPerDay(mStartDate, mEndDate);

			mRow = 7;
			mCol++;
			
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Departmental Report by Day (per Product Type)", wFilterInfo, pStartDate, pEndDate);
		}

		/// <summary>
		/// Writes one bold date cell at the cursor and moves the cursor one column right, so
		/// repeated calls lay the dates out left to right.
		/// </summary>
		private void printPerDayDate(System.DateTime pDate)
		{
			mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
			mExcelView.setCellFontBold(mRow, mCol); 
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, pDate);
			mCol ++;
		}

		/// <summary>
		/// Prints one row per product type with non-zero amounts, followed by a bold "Total
		/// Products" row. Nothing is written when the product type or product cache is missing.
		/// </summary>
		private void printProductTypesPerDay(System.DateTime pStartDate , System.DateTime pEndDate , bool pIncludeInActive, bool pMainCategory)
		{ 
			if (GarletorUtils.GarletorCache.ProductTypes != null && GarletorUtils.GarletorCache.Products != null)
			{
				int wCounter = 0;
				//gets starting row, so that the totals row can sum the rows printed after it
				int wTotalsRow = mRow ;
				string wWhere = "";

				decimal wTotalAmount = new decimal();
				decimal wTotalAmount2 = 0;
				decimal wTotalAmountPerDay = 0;
				System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;
				// wCounter only advances for printed rows, so mProductTypeTotals is filled from
				// index 0 with no gaps for skipped types.
				foreach (GarletorUtils.SdhProductType wSdlPT in GarletorUtils.GarletorCache.ProductTypes)
				{
					if (pIncludeInActive == true || wSdlPT.IsActive == true)
					{
						wTotalAmount2 = 0;
						for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
						{
							// The main-category filter matches on the product's own type. The
							// other filter uses the transaction's CategoryID when present and
							// falls back to the product's type when it is NULL.
							if (pMainCategory == true)
							{
								wWhere = "AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID = " + wSdlPT.ProductTypeID.ToString() ;
							}
							else
							{
								wWhere = "AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + wSdlPT.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + wSdlPT.ProductTypeID.ToString() + ")))" ; 
							}
							
							//if stock not included in departmental then add where clause for only active
							if (pIncludeInActive == false)
							{
								wWhere += " AND IsActive =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
							}
							// Closes the IN subquery that was opened above, so the optional
							// IsActive test applies to SdlProducts inside it.
							wWhere += ")";
							 
							//gets total per day 
							wTotalAmount = getEffectiveDateAmount(wDate, wDate, wWhere);
							wTotalAmount2 += wTotalAmount;
							wTotalAmountPerDay += wTotalAmount;
							wAmountList.Add(wTotalAmount);
						}
						// Rows whose daily amounts sum to zero are skipped, including rows where a
						// +10 and a -10 on different days cancel out.
						if(wAmountList.Sum() != decimal.Zero)
						{
							mCol = 1;
							mRow++;
							mExcelView.setCellValue(mRow, mCol, wSdlPT.Name);
							mCol++;
							//adds through an amount of the same row 
							foreach (decimal wPerDayAmount in wAmountList)
							{
								mExcelView.setCellFormat( mRow, mCol, mExcelView.getCurrencyFormat());
								mExcelView.setCellValue( mRow, mCol, wPerDayAmount);
								mCol++;
							}
							// The arrays are new for each report, so this slot ends up holding
							// this type's total for the whole range.
							mProductTypeTotals[wCounter] += wTotalAmount2;
							mCol++;
							mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
							mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[wCounter]);
							wCounter++;
						}
						wAmountList.Clear();
					}
				}

				// The total row follows only when the section amounted to something. If it does
				// not, mRow is unchanged and the next section starts on the same row.
				if (wTotalAmountPerDay != decimal.Zero)
				{
					mRow++;
					mCol = 1;
					mExcelView.setCellValue(mRow, mCol,"Total Products");
					mCol++;

					//for each day + 1 (starting with a 0) 
					for(int wPlus = 0; wPlus < (pEndDate - pStartDate).Days + 1; wPlus++)
					{
						mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
						// wTotalsRow is the row before the first item, so the range covers just
						// this section's rows: items on rows 2 and 3 give a total on row 4 with
						// =SUM over rows 2 to 3 in each day column.
						mExcelView.setCellFormula1(mRow, mCol, "=SUM("+mExcelView.getCellName(wTotalsRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol)+ ")");
						mExcelView.setCellFontBold(mRow, mCol);
						mCol++;	
					}
					// The section total is stored in the slot after the last printed item, which
					// is the spare slot from the Count + 1 sizing.
					mProductTypeTotals[wCounter] += wTotalAmountPerDay ;
					wCounter++;
					mCol++;
					mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
					mExcelView.setCellFontBold(mRow, mCol);
					mExcelView.setCellValue(mRow, mCol, wTotalAmountPerDay);
					// Leaves an empty row under the total. The next section takes that row as its
					// wTotalsRow, so its SUM ranges start just below it.
					mRow++;
				}
			}
		}

		/// <summary>
		/// Same layout as the product section, one row per levy filtered on LevyID; pIsPerProduct
		/// is not read.
		/// </summary>
		private void printLevyPerDay(System.DateTime pStartDate , System.DateTime pEndDate , bool pIsPerProduct)
		{
			int wCounter = 0;
			int wTotalsRow = mRow ;
			string wWhere = "";

			decimal wTotalAmount = new decimal();
			decimal wTotalAmount2 = 0;
			decimal wTotalAmountPerDay = 0;
			System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;
			if (GarletorUtils.GarletorCache.Levies != null)
			{
				foreach (GarletorUtils.Structs.LevyInfo wSdlL in GarletorUtils.GarletorCache.Levies)
				{
					wTotalAmount2 = 0;
					for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
					{
						// Only the row filter changes per levy; getEffectiveDateAmount adds the
						// date window, the venue and the cancellation exclusion.
						wWhere = " AND SdTransactions.LevyID = " + wSdlL.mLevyID.ToString();
						wTotalAmount = getEffectiveDateAmount(wDate, wDate, wWhere);
						wTotalAmount2 += wTotalAmount;
						wTotalAmountPerDay += wTotalAmount;
						wAmountList.Add(wTotalAmount);
					}
					if(wAmountList.Sum() != decimal.Zero)
					{
						mRow ++;
						mCol = 1;
						mExcelView.setCellValue(mRow, mCol, wSdlL.mName);
						mCol ++;
						foreach (decimal wPerDayAmount in wAmountList)
						{
							mExcelView.setCellFormat(mRow,mCol,mExcelView.getCurrencyFormat());
							mExcelView.setCellValue(mRow,mCol, wPerDayAmount);
							mCol ++;
						}
						mLeviesTotals[wCounter] += wTotalAmount2;
						mCol ++;
						mExcelView.setCellFormat(mRow,mCol, mExcelView.getCurrencyFormat());
						// The post-increment moves mCol past the total cell; this has no effect
						// because the next row resets mCol to 1.
						mExcelView.setCellValue(mRow, mCol++, mLeviesTotals[wCounter]);
						wCounter++;
					}
					wAmountList.Clear();
				}

				if(wTotalAmountPerDay != decimal.Zero)
				{
					mRow++;
					mCol = 1;
					mExcelView.setCellValue(mRow, mCol, "Total Levies");
					mCol++;
					
					for(int wPlus = 0; wPlus < (pEndDate - pStartDate).Days + 1; wPlus ++)
					{
						mExcelView.setCellFormat(mRow,mCol,mExcelView.getCurrencyFormat());
						mExcelView.setCellFormula1(mRow,mCol, "=SUM("+mExcelView.getCellName(wTotalsRow +1 ,mCol) + ":" + mExcelView.getCellName(mRow-1, mCol)+ ")");
						mExcelView.setCellFontBold(mRow,mCol);
						mCol ++;	
					}
					// Here the total slot is assigned, while the other sections add to theirs; the
					// arrays start at zero in each report, so the value stored is the same.
					mLeviesTotals[wCounter] = wTotalAmountPerDay ;
					wCounter ++;
					mCol++;
					mExcelView.setCellFormat(mRow,mCol,mExcelView.getCurrencyFormat());
					mExcelView.setCellFontBold(mRow,mCol);
					mExcelView.setCellValue(mRow,mCol, wTotalAmountPerDay);
					mRow ++;
				}
			}
		}
	
		/// <summary>
		/// Same layout as the product section, one row per payment type filtered on PaymentTypeID,
		/// ending with a "Total Payments" row.
		/// </summary>
		private void printPaymentTypesPerDay(System.DateTime pStartDate , System.DateTime pEndDate , bool pIsPerProduct)
		{
			int wCounter = 0;
			int wTotalsRow = mRow ;
			string wWhere = "";

			decimal wTotalAmount = new decimal();
			decimal wTotalAmount2 = 0;
			decimal wTotalAmountPerDay = 0;
			System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;
			if (GarletorUtils.GarletorCache.PaymentTypes != null)
			{
				foreach (GarletorUtils.GarletorPaymentType wSdlP in GarletorUtils.GarletorCache.PaymentTypes)
				{
					wTotalAmount2 = 0;
					//Gets total amount for the day 
					for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
					{
						wWhere = " AND SdTransactions.PaymentTypeID = " + wSdlP.PaymentTypeID.ToString();
						wTotalAmount = getEffectiveDateAmount(wDate, wDate, wWhere);
						wTotalAmount2 += wTotalAmount;
						wTotalAmountPerDay += wTotalAmount;
						wAmountList.Add(wTotalAmount);
					}
					if(wAmountList.Sum() != decimal.Zero)
					{
						mRow ++;
						mCol = 1;
						mExcelView.setCellValue(mRow, mCol, wSdlP.Name);
						mCol ++;
						//for each payment, adds all amounts against the payment for each day 
						foreach (decimal wPerDayAmount in wAmountList)
						{
							mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
							mExcelView.setCellValue(mRow, mCol, wPerDayAmount);
							mCol ++;
						}
						mPaymentTotals[wCounter] += wTotalAmount2;
						mCol ++;
						mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, mCol++, mPaymentTotals[wCounter]);
						wCounter++;
					}
					wAmountList.Clear();
				}

				if(wTotalAmountPerDay != decimal.Zero)
				{
					mRow++;
					mCol = 1;
					mExcelView.setCellValue(mRow, mCol,"Total Payments");
					mCol ++;
					
					for(int wPlus = 0; wPlus < (pEndDate - pStartDate).Days + 1; wPlus++)
					{
						mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
						mExcelView.setCellFormula1(mRow, mCol, "=SUM("+mExcelView.getCellName(wTotalsRow + 1, mCol) + ":" + mExcelView.getCellName(mRow-1,mCol)+ ")");
						mExcelView.setCellFontBold(mRow,mCol);
						mCol++;	
					}
					mPaymentTotals[wCounter] += wTotalAmountPerDay ;
					wCounter++;
					mCol++;
					mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
					mExcelView.setCellFontBold(mRow, mCol);
					mExcelView.setCellValue(mRow, mCol, wTotalAmountPerDay);
					mRow++;
				}
			}
		}
		/// <summary>
		/// Same layout as the product section, one row per expense type filtered on ExpenseTypeID,
		/// ending with a "Total Expenses " row.
		/// </summary>
		private void printExpenseTypesPerDay(System.DateTime pStartDate , System.DateTime pEndDate , bool pIsPerProduct)
		{
			int wCounter = 0;
			int wTotalsRow = mRow ;
			string wWhere = "";

			decimal wTotalAmount = new decimal();
			decimal wTotalAmount2 = 0;
			decimal wTotalAmountPerDay = 0;
			System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;
			if (GarletorUtils.GarletorCache.ExpenseTypes != null)
			{
				foreach (GarletorUtils.GarletorExpenseType wSdlE in GarletorUtils.GarletorCache.ExpenseTypes)
				{
					wTotalAmount2 = 0;
					for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
					{
						wWhere = " AND SdTransactions.ExpenseTypeID = " + wSdlE.ExpenseTypeID.ToString();
						wTotalAmount = getEffectiveDateAmount(wDate, wDate, wWhere);
						wTotalAmount2 += wTotalAmount;
						wTotalAmountPerDay += wTotalAmount;
						wAmountList.Add(wTotalAmount);
					}
					if(wAmountList.Sum() != decimal.Zero)
					{
						mRow ++;
						mCol = 1;
						mExcelView.setCellValue(mRow, mCol, wSdlE.Name);
						mCol ++;
						//for each expense, adds all the amounts against expenses
						foreach (decimal wPerDayAmount in wAmountList)
						{
							mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
							mExcelView.setCellValue(mRow, mCol, wPerDayAmount);
							mCol ++;
						}
						mExpenseTotals[wCounter] += wTotalAmount2;
						mCol ++;
						mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
						mExcelView.setCellValue(mRow, mCol, mExpenseTotals[wCounter]);
						wCounter ++;
					}
					wAmountList.Clear();
				}
				if(wTotalAmountPerDay != decimal.Zero)
				{
					mRow++;
					mCol = 1;
					mExcelView.setCellValue(mRow, mCol, "Total Expenses ");
					mCol ++;

					//for each day printed 
					for(int wPlus = 0; wPlus < (pEndDate - pStartDate).Days + 1; wPlus ++)
					{
						mExcelView.setCellFormat(mRow,mCol,mExcelView.getCurrencyFormat());
						mExcelView.setCellFormula1(mRow, mCol, "=SUM("+mExcelView.getCellName(wTotalsRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol)+ ")");
						mExcelView.setCellFontBold(mRow, mCol);
						mCol++;	
					}
					mExpenseTotals[wCounter] += wTotalAmountPerDay ;
					wCounter++;
					mCol++;
					mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
					mExcelView.setCellFontBold(mRow, mCol);
					mExcelView.setCellValue(mRow, mCol, wTotalAmountPerDay);
					mRow++;
				}
			}
		}

		/// <summary>
		/// Returns the sum of uncancelled transaction amounts for the active venue whose
		/// DateEffective falls between the start of pStartDate's day and the end of pEndDate's day,
		/// narrowed further by pWhere.
		/// </summary>
		private decimal getEffectiveDateAmount(System.DateTime pStartDate , System.DateTime pEndDate , string pWhere)
		{
			decimal wResult = new decimal();

			// Turns the end into the last second of its day: 5 Mar 14:00 becomes 6 Mar 00:00 and
			// then 5 Mar 23:59:59, so the inclusive <= test covers the whole day.
			pEndDate = pEndDate.Date.AddDays(1);
			pEndDate = pEndDate.AddSeconds(-1);

			try
			{
				// A single space is added before pWhere because the product filter starts with
				// "AND" and has no leading space.
				string wSql = "SELECT SUM(Amount) FROM SdTransactions (NOLOCK)  WHERE SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() +" " + pWhere ;
				System.Collections.Generic.List<GarletorUtils.Structs.DBParam> wParams  = new System.Collections.Generic.List<GarletorUtils.Structs.DBParam>();
				GarletorUtils.Structs.DBParam wDBParam = new GarletorUtils.Structs.DBParam();
				wDBParam.Name ="@StartDate"; 
				wDBParam.DBType  = System.Data.DbType.DateTime ;
				wDBParam.Value = pStartDate.Date;
				wParams.Add(wDBParam);
				wDBParam.Name = "@EndDate";
				wDBParam.DBType = System.Data.DbType.DateTime;
				wDBParam.Value = pEndDate;
				wParams.Add(wDBParam);
				// SUM without GROUP BY yields a single row, so the loop reads that one value; if
				// the table has no rows at all, the result stays zero.
				System.Data.DataTable wT = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(wSql, wParams));
				foreach (System.Data.DataRow wRow in wT.Rows)
				{
					wResult = SBase.Utils.SQLObjectGetDecimal(wRow[0]);
				}	
			}
			catch(System.Exception wEx)
			{
				// Rethrows with the same message and keeps the original exception as the inner
				// exception.
				throw new System.Exception(wEx.Message, wEx);
			}
			return wResult ;
		}
	
		/// <summary>
		/// Writes one "Deposits Applied" row using the deposit condition from the cache and the
		/// effective date, and adds each day into mDepositsAppliedTotals.
		/// </summary>
		private void printDepositsAppliedPerDay(System.DateTime pStartDate , System.DateTime pEndDate)
		{
			System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;
			//where, states that where deposit = true
			for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
			{
				decimal wDepositAmount = new decimal();
				// The condition is rebuilt on every day's iteration although it does not depend on
				// the date.
				string wWhere = " AND " + GarletorUtils.GarletorCache.GetIsDepositString("SdTransactions") ;
				wDepositAmount = getEffectiveDateAmount(wDate, wDate, wWhere);
				wAmountList.Add(wDepositAmount);
			}
			// Unlike the sections above, no wTotalsRow or SUM formula row is written here; the row
			// total comes from the field accumulated in the loop.
			if(wAmountList.Sum() != decimal.Zero)
			{
				mRow ++;
				mCol = 1;
				mExcelView.setCellValue(mRow, mCol, "Deposits Applied") ;
				mCol ++;
		
				foreach (decimal wPerDayAmount in wAmountList)
				{
					mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, mCol, wPerDayAmount);
					mCol ++;
					mDepositsAppliedTotals += wPerDayAmount;
				}
			}
			wAmountList.Clear();
			// The field is only added to inside the row block above, so this test succeeds exactly
			// when the row was printed, and the total lands in the "Totals" column of that row.
			if (mDepositsAppliedTotals != decimal.Zero)
			{
				mCol++;
				mExcelView.setCellFormat(mRow,mCol,mExcelView.getCurrencyFormat());
				mExcelView.setCellValue(mRow,mCol, mDepositsAppliedTotals);
				mRow++;
			}
		}
		/// <summary>
		/// Same as the deposits-applied row, but amounts are chosen by creation date through
		/// getDateCreatedAmount and accumulate into mDepositsReceivedTotals.
		/// </summary>
		private void printDepositsReceivedPerDay(System.DateTime pStartDate , System.DateTime pEndDate)
		{
			System.Collections.Generic.List<decimal> wAmountList = new System.Collections.Generic.List<decimal>() ;

			for (System.DateTime wDate = pStartDate ; wDate <= pEndDate ; wDate = wDate.AddDays(1))
			{
				decimal wDepositAmount = new decimal();
				string wWhere = " AND " + GarletorUtils.GarletorCache.GetIsDepositString("SdTransactions") ;
				// Creation date is used here instead of the effective date, so the same deposit
				// can fall on different days in the applied and received rows.
				wDepositAmount = getDateCreatedAmount(wDate, wDate, wWhere);
				wAmountList.Add(wDepositAmount);
			}
			if(wAmountList.Sum() !=  decimal.Zero)
			{
				mRow++;
				mCol = 1;
				mExcelView.setCellValue(mRow, mCol, "Deposits Received");
				mCol++;
				
				foreach (decimal wPerDayAmount in wAmountList)
				{
					mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
					mExcelView.setCellValue(mRow, mCol, wPerDayAmount);
					mCol ++;
					mDepositsReceivedTotals += wPerDayAmount;
				}
			}
			wAmountList.Clear();
			if (mDepositsReceivedTotals != decimal.Zero)
			{
				mCol++;
				mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
				mExcelView.setCellValue(mRow, mCol, mDepositsReceivedTotals);
				mRow++;
			}
		}

		/// <summary>
		/// Like getEffectiveDateAmount but filters on DateCreated. The end is moved to 23:59:59 of
		/// its day, and the start bound is used exactly as passed, time of day included.
		/// </summary>
		private decimal getDateCreatedAmount(System.DateTime pStartDate , System.DateTime pEndDate , string pWhere)
		{
			decimal wResult = new decimal();
			
			pEndDate = pEndDate.Date;
			//adds 1 day 
			pEndDate = pEndDate.AddDays(1);
			//minus 1 sec
			pEndDate = pEndDate.AddSeconds(-1);

			try
			{
				// pWhere is appended directly after the venue ID, so it must begin with a space,
				// as the deposit filter " AND ..." does.
				string wSql = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() + pWhere;
				System.Collections.Generic.List<GarletorUtils.Structs.DBParam> wParams  = new System.Collections.Generic.List<GarletorUtils.Structs.DBParam>();
				GarletorUtils.Structs.DBParam wDBParam = new GarletorUtils.Structs.DBParam();
				wDBParam.Name ="@StartDate"; 
				wDBParam.DBType  = System.Data.DbType.DateTime ;
				// The start is not truncated to midnight here; the callers pass dates stepped from
				// the report start, so any time of day on that start carries into every day's
				// window.
				wDBParam.Value = pStartDate;
				wParams.Add(wDBParam);
				wDBParam.Name = "@EndDate";
				wDBParam.DBType = System.Data.DbType.DateTime;
				wDBParam.Value = pEndDate;
				wParams.Add(wDBParam);
				System.Data.DataTable wT = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(wSql, wParams));
				foreach (System.Data.DataRow wRow in wT.Rows)
				{
					wResult = SBase.Utils.SQLObjectGetDecimal(wRow[0]);
				}	
			}
			catch	(System.Exception wEx)
			{
				throw new System.Exception(wEx.Message, wEx);
			}
			return wResult;
		}
	}

}
