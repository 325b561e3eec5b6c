/*
 * Runs a SQL Server stored procedure under SQL authentication and turns its single output value
 * into a T. Every overload builds a parameter list and hands it to the list-taking
 * ExecuteStoredProcedure. That method appends an @result output parameter, executes, reads @result
 * as Base64 text holding UTF-16 JSON and deserializes it with Json.NET. Each stage wraps its
 * failure in a labelled exception, and the outer catch wraps that again, so the failing stage is
 * found on InnerException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Scout.Common14.Sql {
	/// <summary>
	/// Shape of a result a procedure may return: a nullable success flag, exception details as raw
	/// JSON, a context id and a directory.
	/// </summary>
	public class SqlResult {

		public bool? Success { get; set; }

		public JObject Exception { get; set; }

		public Guid Context { get; set; }

		public string Directory { get; set; }
		

	}

	public class SqlHelper {

		public static T ExecuteStoredProcedure<T>(string dataSource, string initialCatalog, string userId, string password, string procedure, IEnumerable<SqlParameter> parameters) where T : new() {
			try {

				var builder = new SqlConnectionStringBuilder {
					DataSource = dataSource,
					InitialCatalog = initialCatalog,
					UserID = userId,
					Password = password
				};
               
                string result = null;

				using (var cn = new SqlConnection(builder.ConnectionString)) {

					try {
						cn.Open();
					} catch (Exception exc) {
						throw new Exception("Unable to open sql connection.", exc);
					}

					using (var cmd = new SqlCommand(procedure, cn)) {
						try {
						    cmd.CommandType = CommandType.StoredProcedure;
                            // Timeout is in seconds, so 600 allows ten minutes before
                            // ExecuteNonQuery fails.
                            cmd.CommandTimeout = 600;
							foreach (var parameter in parameters) {
								cmd.Parameters.Add(parameter);
							}

							// The procedure must declare @result as an output parameter, because
							// SQL Server rejects arguments a procedure does not declare.
							cmd.Parameters.Add(new SqlParameter() {
								ParameterName = "@result",
								SqlDbType = SqlDbType.NVarChar,
								Direction = ParameterDirection.Output,
								Size = Int32.MaxValue
							});

						} catch (Exception exc) {
							throw new Exception("Unable to prepare stored procedure.", exc);
						}

						try {
							cmd.ExecuteNonQuery();
						} catch (Exception exc) {
							throw new Exception("Unable to execute stored procedure.", exc);
						}

						// Convert.ToString turns a DBNull or null value into an empty string here
						// rather than throwing.
						result = Convert.ToString(cmd.Parameters["@result"].Value); 

					}
                }
              
                try {

					// Example: "ewB9AA==" decodes to bytes 7B 00 7D 00, which is UTF-16 for "{}",
					// and that deserializes to a T with default members.
					var resultBuffer = Convert.FromBase64String(result);

                  
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(System.Text.Encoding.Unicode.GetString(resultBuffer));

				} catch (Exception exc) {
					throw new Exception("Unable to parse stored procedure result.", exc);
				}

			} catch (Exception exc) {
				throw new Exception("Unable to execute stored procedure.", exc);
			}

		}

		public static T ExecuteStoredProcedure<T>(string dataSource, string initialCatalog, string userId, string password, string procedure, Guid id) where T : new() {
			var parameters = new List<SqlParameter>() {
				new SqlParameter() {
					ParameterName = "@id",
					SqlDbType = SqlDbType.UniqueIdentifier,
					Direction = ParameterDirection.Input,
					Value = id
				}
			};

			return ExecuteStoredProcedure<T>(
				dataSource,
				initialCatalog,
				userId,
				password,
				procedure,
				parameters);
		}

		public static T ExecuteStoredProcedure<T>(string dataSource, string initialCatalog, string userId, string password, string procedure) where T : new() {
            return ExecuteStoredProcedure<T>(
				dataSource,
				initialCatalog,
				userId,
				password,
				procedure,
				new List<SqlParameter>());
        }
		public static T ExecuteStoredProcedure<T>(string dataSource, string initialCatalog, string userId, string password, string procedure, string data, string log, string destination) where T : new() {
			var parameters = new List<SqlParameter>() {
				new SqlParameter() {
					ParameterName = "@data",
					SqlDbType = SqlDbType.NVarChar,
					Direction = ParameterDirection.Input,
					Value = data
				},
				new SqlParameter() {
					ParameterName = "@log",
					SqlDbType = SqlDbType.NVarChar,
					Direction = ParameterDirection.Input,
					Value = log
				},
				new SqlParameter() {
					ParameterName = "@destination",
					SqlDbType = SqlDbType.NVarChar,
					Direction = ParameterDirection.Input,
					Value = destination
				}
			};

			return ExecuteStoredProcedure<T>(
				dataSource,
				initialCatalog,
				userId,
				password,
				procedure,
				parameters);
		}

	}


}
