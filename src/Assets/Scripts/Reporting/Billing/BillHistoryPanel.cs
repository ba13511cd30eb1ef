/*
 * Loads and shows a table of bills for a chosen time period, and filters the rows already shown.
 * OnValueChanged turns the dropdown choice into a list of date tags and restarts
 * LoadRecentTransactionsAsync. That coroutine clears the table, then fetches one JSON map per date
 * and adds a row for each entry. FixedUpdate watches the custom date range and reloads when it
 * changes. OnSearch hides or shows rows by search text and type filter without reloading.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
public class BillHistoryPanel : MonoBehaviour
{
	public GameObject TransactionElement;

	public RectTransform tableContentHolder;
	
	public TMP_Dropdown TimePeriodDropdown;

	public GameObject LoadingBarTransaction;

	public TMP_InputField SearchBar;

	public TMP_Dropdown Filter;
	public GameObject TimePeriodSelect;
	public CalenderInput dateFrom;
	public CalenderInput dateTo;
	
	private string lastDateFrom;
	private Coroutine loadRoutine;
    private string lastDateTo;
	
	public void OnSearch(){
		string searchString = SearchBar.text;
		for (int i = 0; i < tableContentHolder.childCount;i++) {
			bool show = false;
			RecentTransactionsTableElement rt = tableContentHolder.GetChild(i).GetComponent<RecentTransactionsTableElement>();

			// The match ignores case, and an empty search string matches every row because
			// Contains with an empty string returns true.
			show = rt.billData.billID.Contains(searchString,System.StringComparison.OrdinalIgnoreCase) || rt.billData.customerDetails.Name.Contains(searchString,System.StringComparison.OrdinalIgnoreCase) || rt.billData.customerDetails.phoneNumber.Contains(searchString,System.StringComparison.OrdinalIgnoreCase);

			if (show) {
				// The "All" option skips the type check; any other option must equal BillType
				// exactly.
				if (Filter.options[Filter.value].text != "All") {
					show = Filter.options[Filter.value].text == rt.billData.BillType;
				}

			}
			rt.gameObject.SetActive(show);
		}
	}

	public void OnValueChanged(){
		List<string> addDatesTags = new List<string>();
		if (TimePeriodDropdown.value == 0) {
			// A tag is day, month and year joined with no separator, so day 5 and month 3 give
			// "53" followed by the year.
			addDatesTags.Add(System.DateTime.Now.Day.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Year.ToString());
		}

		if (TimePeriodDropdown.value == 1) {
			if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Monday) {
				addDatesTags.Add(System.DateTime.Now.Day.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Year.ToString());

			} else {
				// Walks back one day at a time from today and includes Monday itself, so Wednesday
				// yields three tags.
				for (System.DateTime date = System.DateTime.Now;;date = date.AddDays(-1)) {
					addDatesTags.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
					if (date.DayOfWeek == System.DayOfWeek.Monday) {
						break;
					}
				}
			}

		}
		
		if (TimePeriodDropdown.value == 2) {
			// Covers every day from the 1st up to today in the current month.
			for (int i = 1;i <= System.DateTime.Now.Day; i++) {
				addDatesTags.Add(i.ToString() + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Year.ToString());
			}
		}
		
		
		
		if (TimePeriodDropdown.value == 3) {
			System.DateTime from = new System.DateTime(dateFrom.year,dateFrom.month,dateFrom.day);
			System.DateTime to = new System.DateTime(dateTo.year,dateTo.month,dateTo.day);
			// Both ends are included; if from is after to, no tags are added and the load just
			// empties the table.
			for (System.DateTime date = from; date <= to;date = date.AddDays(1)) {
				addDatesTags.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
				if (date == to) {
					break;
				}
			}
		}


		// Stopping the earlier load keeps two coroutines from adding rows to the same table.
		if (loadRoutine != null) {
			StopCoroutine(loadRoutine);
		}
		loadRoutine = StartCoroutine(LoadRecentTransactionsAsync(addDatesTags));
	}

	private void FixedUpdate(){
		TimePeriodSelect.SetActive(TimePeriodDropdown.value == 3);
		try {
            // Reloads only while both calendars are closed, so picking a date does not reload
            // mid-selection.
            if (TimePeriodDropdown.value == 3 && !dateFrom.calender.gameObject.activeInHierarchy && !dateTo.calender.gameObject.activeInHierarchy) {
                string tempFrom = dateFrom.day.ToString() + "/" + dateFrom.month.ToString() + "/" + dateFrom.year.ToString();
                string tempTo = dateTo.day.ToString() + "/" + dateTo.month.ToString() + "/" + dateTo.year.ToString();

                if (tempFrom != lastDateFrom || tempTo != lastDateTo) {
                    System.DateTime fromDate = new System.DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
                    System.DateTime toDate = new System.DateTime(dateTo.year,dateTo.month,dateTo.day);
                    if (toDate >= fromDate) {
                    OnValueChanged();

                    }
                }
                // The last values are stored even when the range is rejected, so an invalid range
                // is not rechecked every frame.
                lastDateFrom = tempFrom;
                lastDateTo = tempTo;
            }

        } catch (System.Exception err) {
            // An impossible day, month or year makes the DateTime constructor throw; it is logged
            // and the frame is skipped.
            Debug.Log(err);
        }

	}
	

	public IEnumerator LoadRecentTransactionsAsync(List<string> dates){
		for (int i = 0; i < tableContentHolder.childCount; i++) {
			// Destroy is deferred to the end of the frame, so childCount stays the same while this
			// loop runs.
			Destroy(tableContentHolder.GetChild(i).gameObject);
		}

		LoadingBarTransaction.SetActive(true);

		
		for (int k = 0; k < dates.Count;k++) {
			string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + dates[k] + ".json";
			using (UnityWebRequest request = UnityWebRequest.Get(path)) {
				// Requests run one after another, one for each date tag.
				yield return request.SendWebRequest();
				if (request.result == UnityWebRequest.Result.Success) {
					string data = request.downloadHandler.text;
					// A body of "null" or empty means that date has nothing to add and is skipped.
					if (data != null && data != "null" && data != string.Empty) {
						Dictionary<string,string> billIds = new Dictionary<string, string>();
						billIds = JsonConvert.DeserializeObject<Dictionary<string,string>>(data);
						if (billIds != null) {
							foreach(KeyValuePair<string,string> pair in billIds) {
								GameObject g = Instantiate(TransactionElement);
								g.transform.SetParent(tableContentHolder,false);
								// Each new row goes to the top, so later dates and entries appear
								// above earlier ones.
								g.transform.SetSiblingIndex(0);
								g.GetComponent<TransactionTable>().mainCanvas = ApplicationManager.instance.mainCanvas;
								g.GetComponent<TransactionTable>().TableHolder = tableContentHolder;
								
								RecentTransactionsTableElement rt = g.GetComponent<RecentTransactionsTableElement>();
								rt.billNumber = pair.Key;
								rt.billType = pair.Value;
							}

						}
					}

				}
			}
		}
		// If a newer load stopped this coroutine, the bar is not hidden here; the newer load turns
		// it on and hides it when it finishes.
		LoadingBarTransaction.SetActive(false);
	}
}
