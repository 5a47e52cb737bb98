/*
 * Wraps a licensing REST service's v5 API for entitlements and activations: it looks items up by
 * id, activates a product against two lock codes, requests revocation tickets and submits
 * revocation proofs. Every method is static and works on a RestClient that the caller owns, so the
 * base address and the credentials set by LoginByEID carry over to each later call on that client.
 * Each request method returns the HTTP status and passes the raw response out through restRet.
 */
using RestSharp;
using System;
using System.CodeDom;
using System.Net;

public class EMSWrapperV5
{
    public static void LoginByEID(RestClient client, string eid) {
        // The user name is the fixed text "eId" and the entitlement id is the password. The
        // authenticator stays on the shared client, so it applies to every later request made
        // through that client.
        client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator("eId", eid);
    }

    // Method to get entitlement item for selected eid
    public static System.Net.HttpStatusCode getEntitlementItemById(RestClient client, string eid, out IRestResponse restRet)
    {
        restRet = null;
        // The id goes into the path as an "eId=" segment, not as a query string.
        RestRequest restRequest = new RestRequest(String.Format("/ems/api/v5/entitlements/eId={0}", eid));
        IRestResponse result = client.Get(restRequest);
        // RestSharp reports status 0 when no HTTP response arrived, for example on a connection
        // failure. In that case restRet stays null, so callers must check the status before
        // reading the response.
        if (result.StatusCode == 0) {
            return result.StatusCode;
        }
        restRet = result;
        return result.StatusCode;
    }

    // Method to get activation item for selected aid
    public static System.Net.HttpStatusCode getActivationById(RestClient client, string aid, out IRestResponse restRet) {
        restRet = null;
        // The activation id uses the same "aId=" path segment as the two revocation calls below.
        RestRequest restRequest = new RestRequest(String.Format("/ems/api/v5/activations/aId={0}", aid));
        IRestResponse result = client.Get(restRequest);
        if (result.StatusCode == 0) {
            return result.StatusCode;
        }
        restRet = result;
        return result.StatusCode;
    }

    public static System.Net.HttpStatusCode createActivation(RestClient client, string pkId, string priLockcode, string secLockcode, out IRestResponse restRet) {
        restRet = null;
        RestRequest restRequest = new RestRequest(Method.POST);
        // A POST to bulkActivate with a JSON body that holds one product and two lock-code
        // criteria.
        restRequest.Resource = "/ems/api/v5/activations/bulkActivate";
        restRequest.RequestFormat = RestSharp.DataFormat.Json;
        restRequest.AddJsonBody(new
        {
            activation = new
            {
                migrationInfo = new
                {
                    migrations = new[]{
                        new{
                            // Sends a single migration entry with an empty text value and a false
                            // flag.
                            pos020arinc = "",
                            pos020 = false
                        }
                    }
                },
                productIds = new
                {
                    productId = new[]{
                      new
                      {
                          // Requests exactly one unit of the product key pkId.
                          quantity = 1,
                          pkId = pkId,
                          arincId = ""
                      },
                    }
                },
                activationCriteria = new
                {
                    activationCriterion = new[]{
                      new
                      {
                          // Both criteria use type "1010". The primary and secondary lock codes
                          // travel in sysCriteriaInfoTypeId, and each is marked sensitive but not
                          // invisible.
                          name = "PRIMARY_1_CRITERIA",
                          sysCriteriaTypeId = "1010",
                          info = new
                          {
                              name = "PRIMARY_1_INFO",
                              sysCriteriaInfoTypeId = priLockcode,
                              isinvisible = false,
                              issensitive = true
                          }
                      },
                      new
                      {
                          name = "SECONDARY_1_CRITERIA",
                          sysCriteriaTypeId = "1010",
                          info = new
                          {
                              name = "SECONDARY_1_INFO",
                              sysCriteriaInfoTypeId = secLockcode,
                              isinvisible = false,
                              issensitive = true
                          }
                      },
                    }
                }
            }
        });
        // Execute is used rather than Get because the POST method is already set on the request.
        IRestResponse result = client.Execute(restRequest);
        if (result.StatusCode == 0) {
            return result.StatusCode;
        }
        restRet = result;
        return result.StatusCode;
    }

    public static System.Net.HttpStatusCode createRevocationRequest(RestClient client, string aId, out IRestResponse restRet)
    {
        restRet = null;
        RestRequest restRequest = new RestRequest(Method.POST);
        restRequest.Resource = String.Format("/ems/api/v5/activations/aId={0}/generatePermissionTickets", aId);
        restRequest.RequestFormat = RestSharp.DataFormat.Json;
        // The target version is a fixed value, so every permission ticket is requested for the
        // same version range.
        restRequest.AddParameter("target-rms-version", "RMS 8.4.1 to RMS 8.5.9");
        IRestResponse result = client.Execute(restRequest);
        if (result.StatusCode == 0) {
            return result.StatusCode;
        }
        restRet = result;
        return result.StatusCode;
    }

    public static HttpStatusCode submitRevokeProofs(RestClient client, string aId, string revocationProof, out IRestResponse restRet)
    {
        restRet = null;
        RestRequest restRequest = new RestRequest(Method.POST);
        restRequest.Resource = String.Format("/ems/api/v5/activations/aId={0}/submitRevokeProofs", aId);
        restRequest.RequestFormat = RestSharp.DataFormat.Json;
        // Unlike the activation body, productId here is a single object holding the proof, not an
        // array.
        restRequest.AddJsonBody(new
        {
            productIds = new {
                productId = new {
                    revocationProof = revocationProof
                }
            }
        }
        );
        IRestResponse result = client.Execute(restRequest);
        if (result.StatusCode == 0) {
            return result.StatusCode;
        }
        restRet = result;
        return result.StatusCode;
    }
}
