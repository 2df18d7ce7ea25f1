/*
 * Shows a counter's current queue number in a title and lets the user move it through a web API.
 * On load it reads Url, token and NomeBanco from app settings, trades the configured token for a
 * bearer token, then fetches the current number and re-polls it on a timer. GetEliminaCode and
 * GetNextEliminaCode both send the bearer token kept in authToken, so authentication has to
 * succeed first. Every API call unwraps a ReturnObject envelope: a non-empty Message becomes an
 * exception, and Data is parsed again into a typed model.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Text;
using System.Configuration;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Linq;
using CodeLanrariaClient.Properties;

namespace CodeLanrariaClient
{
	public partial class MainWindow : Window
	{
		string strDataPath = "";
		string strNomeBanco = "";
		string pathClient = "";
		int maxCounter = 100;

		string url = "";
		string token = "";

		/// <summary>
		/// Last number returned by the server, kept as text for the title.
		/// </summary>
		string currentNumber = string.Empty;

		/// <summary>
		/// Bearer token set once at load and attached to every later request.
		/// </summary>
		string authToken = string.Empty;

		public MainWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			url = ConfigurationManager.AppSettings["Url"];
			token = ConfigurationManager.AppSettings["token"];
			strNomeBanco = ConfigurationManager.AppSettings["NomeBanco"];
			var MaxCounter = ConfigurationManager.AppSettings["MaxCounter"];

			try
			{
				// An authentication failure returns here, before the first fetch and before the
				// polling timer is created.
				authToken = GetBearerToken().Result;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Errore autenticazione : " + ex.Message, "Code Client", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			try
			{
				currentNumber = GetEliminaCode().Result;
				txtTitle.Text = $"Banco {strNomeBanco} : {currentNumber}";
			}
			catch (Exception ex)
			{
				MessageBox.Show("Errore comunicazione : " + ex.Message, "Code Client", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// Re-fetches the number every 1 minute 1 second; errors are swallowed, so the title
			// keeps its last value.
			DispatcherTimer timer = new DispatcherTimer(new TimeSpan(0, 1, 1),
										DispatcherPriority.Normal,
										delegate
										{
											try
											{
												currentNumber = GetEliminaCode().Result;
												txtTitle.Text = $"Banco {strNomeBanco} : {currentNumber}";
											}
											catch (Exception ex)
											{
											}
										},
										this.Dispatcher);
		}

		private async Task<string> GetBearerToken()
		{
			var client = new HttpClient();
			var request = url + "api/user/authenticate-by-token";

			// Sends the configured token as a JSON body of the form {"token": ...}.
			var content = new StringContent(JsonConvert.SerializeObject(new UserToken() { token = token }), Encoding.UTF8, "application/json");

			HttpResponseMessage response = await client.PostAsync(request, content).ConfigureAwait(false);

			if (!response.IsSuccessStatusCode)
			{
				throw new InvalidOperationException("Cannot obtain bearer token");
			}

			// A successful HTTP status can still carry an error text in Message, which is raised
			// as an exception.
			var returnResult = JsonConvert.DeserializeObject<ReturnObject>(await response.Content.ReadAsStringAsync());

			if (!string.IsNullOrEmpty(returnResult.Message))
			{
				throw new Exception(returnResult.Message);
			}

			// Data is deserialized as a plain object, so it is turned back into JSON text and
			// parsed again as the user model.
			var user = JsonConvert.DeserializeObject<Model.Synovan.UserSynovan>(returnResult.Data.ToString());

			return user.Token;

		}

		private async Task<string> GetEliminaCode()
		{
			var client = new HttpClient();
			var request = url + "api/business/get-elimina-coda";

			// Without this header the endpoint receives no bearer token from the authentication
			// step.
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

			HttpResponseMessage response = await client.GetAsync(request).ConfigureAwait(false);

			if (!response.IsSuccessStatusCode)
			{
				throw new InvalidOperationException("Errore nel recupero dati dal server");
			}

			var returnResult = JsonConvert.DeserializeObject<ReturnObject>(await response.Content.ReadAsStringAsync());

			if (!string.IsNullOrEmpty(returnResult.Message))
			{
				throw new Exception(returnResult.Message);
			}

			var eliminaCode = JsonConvert.DeserializeObject<EliminaCodaModel>(returnResult.Data.ToString());

			return eliminaCode.currentNumber.ToString();

		}

		/// <summary>
		/// Appends next to the endpoint path; the minus button passes 0 and the plus button 1, and
		/// the number the server returns is given back as text.
		/// </summary>
		private async Task<string> GetNextEliminaCode(int next)
		{
			var client = new HttpClient();
			var request = url + "api/business/next-elimina-coda/"+ next.ToString();

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

			HttpResponseMessage response = await client.GetAsync(request).ConfigureAwait(false);

			if (!response.IsSuccessStatusCode)
			{
				throw new InvalidOperationException("Errore nel recupero dati dal server");
			}

			var returnResult = JsonConvert.DeserializeObject<ReturnObject>(await response.Content.ReadAsStringAsync());

			if (!string.IsNullOrEmpty(returnResult.Message))
			{
				throw new Exception(returnResult.Message);
			}

			var eliminaCode = JsonConvert.DeserializeObject<EliminaCodaModel>(returnResult.Data.ToString());

			return eliminaCode.currentNumber.ToString();

		}

		private void btMinus_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				currentNumber = GetNextEliminaCode(0).Result;
				txtTitle.Text = $"Banco {strNomeBanco} : {currentNumber}";
			}
			catch (Exception ex)
			{
				MessageBox.Show("Errore comunicazione : " + ex.Message, "Code Client", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Returns the largest number found in the .dat file names in pathClient, read after the
		/// first two characters, e.g. ab17.dat gives 17; unparsable names count as 0, no files
		/// gives 0, and a name shorter than two characters makes Substring throw.
		/// </summary>
		private int getMax()
		{
			List<string> files = Directory.GetFiles(pathClient, "*.dat", SearchOption.TopDirectoryOnly).ToList();
			int intMax = 0;
			foreach (string item in files)
			{
				int intTmp = 0;
				int.TryParse(Path.GetFileNameWithoutExtension(item).Substring(2), out intTmp);
				if (intTmp > intMax)
				{
					intMax = intTmp;
				}
			}
			return intMax;
		}

		private void btPlus_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				currentNumber = GetNextEliminaCode(1).Result;
				txtTitle.Text = $"Banco {strNomeBanco} : {currentNumber}";
			}
			catch (Exception ex)
			{
				MessageBox.Show("Errore comunicazione : " + ex.Message, "Code Client", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove lets the user move the window by pressing on the grid.
			base.OnMouseLeftButtonDown(e);
			this.DragMove();
		}
	}
}
