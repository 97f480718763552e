/*
 * Builds the request bodies sent to the payment host. `worldPayHostedXML` covers hosted-page setup
 * and follow-up operations, `worldPayXML` covers card transactions, and `worldNetJSON` and
 * `worldNetJSONCompletion` produce the JSON variants. Each builder reads a `WorldPayData`, writes
 * defaults and normalised values back into it, and returns the body as a string.
 * `worldPayHostedXML` hands some setup methods to `worldPayXML` or `executePASSFromID`.
 * `worldPayXML` itself switches to `worldNetJSON` when `isWorldNet` is set. The shared helpers
 * escape XML and JSON text, force a point as the decimal mark, and pull a dotted version number
 * out of device text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Text;

namespace GardaTia
{
	public partial class WorldPay
	{


		/// <summary>
		/// Builds the hosted-payment XML for one request. It picks a root tag from
		/// `data.transactionSetup`, then adds sections depending on which flag that choice set.
		/// Several fields of `data` are rewritten as a side effect: `amount`, `referenceNumber`,
		/// `ticketNumber`, `terminalID` and `laneNumber`. The caller can therefore read back the
		/// exact values that were sent.
		/// </summary>
		public string worldPayHostedXML(WorldPayData data)
		{
			// The routing compares the enum's integer value, so order matters. A value of 19 or
			// more, or the account-authorization method, always goes to `worldPayXML` with partial
			// approval switched off. Only values below 19 can reach the second test, where 14 to
			// 18 or the account-update method go to `executePASSFromID`.
			if ((int)data.transactionSetup >= 19 || data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_AUTHORIZATION)
			{
				return worldPayXML(data, false);
			}
			else if ((int)data.transactionSetup >= 14 || data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_UPDATE)
			{
				return executePASSFromID(data);
			}

			StringBuilder xml = new StringBuilder();

			// The root tag defaults to `TransactionSetup`. Each of the following checks replaces
			// it for one specific setup method and raises the flag that later decides which
			// sections are written.
			string theTag = "TransactionSetup";
			bool isCompletion = false;
			bool isVoid = false;
			bool isReversal = false;
			bool isCardCredit = false;
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT)
			{
				theTag = "CreditCardCredit";
				isCardCredit = true;
			}
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_COMPLETION)
			{
				theTag = "CreditCardAuthorizationCompletion";
				isCompletion = true;
			}
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_VOID)
			{
				theTag = "CreditCardVoid";
				isVoid = true;
			}
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_REVERSAL)
			{
				theTag = "CreditCardReversal";
				isReversal = true;
			}
			/* begin transaction setup request */
			xml.Append('<').Append(theTag).Append(" xmlns=\"https://transaction.elementexpress.com\">").AppendLine();
			// `escapeXml` returns null for a null credential. `StringBuilder.Append` of a null
			// string adds nothing, so the element is written empty rather than failing.
			xml.AppendLine("    <Credentials>");
			xml.Append("        <AccountID>").Append(escapeXml(data.accountID)).AppendLine("</AccountID>");
			xml.Append("        <AccountToken>").Append(escapeXml(data.accountToken)).AppendLine("</AccountToken>");
			xml.Append("        <AcceptorID>").Append(escapeXml(data.acceptorID)).AppendLine("</AcceptorID>");
			xml.AppendLine("    </Credentials>");
			xml.AppendLine("    <Application>");
			// `applicationID` is a member of the partial class, not of `data`, so every request
			// built by this class sends the same value.
			xml.Append("        <ApplicationID>").Append(applicationID).AppendLine("</ApplicationID>");
			xml.AppendLine("        <ApplicationName>IPS_Hosted_Payments</ApplicationName>");
			xml.AppendLine("        <ApplicationVersion>1.00</ApplicationVersion>");
			xml.AppendLine("    </Application>");

			// Card
			if (isCardCredit)
			{
				// Only a card credit sends raw card number and expiry. No other path in this
				// method writes a `Card` element.
				xml.AppendLine("    <Card>");
				xml.Append("        <CardNumber>").Append(escapeXml(data.cardNumber)).AppendLine("</CardNumber>");
				xml.Append("        <ExpirationMonth>").Append(escapeXml(data.expirationMonth)).AppendLine("</ExpirationMonth>");
				xml.Append("        <ExpirationYear>").Append(escapeXml(data.expirationYear)).AppendLine("</ExpirationYear>");
				xml.AppendLine("    </Card>");
			}

			// transaction setup

			if ((!isCompletion) && (!isReversal) && (!isVoid) && (!isCardCredit))
			{
				// The setup section is written only for plain setup methods, that is, when none of
				// the four specific tags was chosen. Its optional display fields appear only when
				// non-empty.
				xml.AppendLine("    <TransactionSetup>");
				// The setup method goes out as the enum's integer value, so renumbering the enum
				// changes what the host receives.
				xml.Append("        <TransactionSetupMethod>").Append((int)data.transactionSetup).AppendLine("</TransactionSetupMethod>");
				xml.AppendLine("        <Embedded>0</Embedded>");
				xml.Append("        <CVVRequired>").Append((data.cvvRequired ? "1" : "0")).AppendLine("</CVVRequired>");
				xml.Append("        <AutoReturn>").Append((data.autoReturn ? "1" : "0")).AppendLine("</AutoReturn>");
				if (!string.IsNullOrEmpty(data.logoURL))
				{
					xml.AppendLine("        <LogoURL>" + escapeXml(data.logoURL) + "</LogoURL>");
				}
				if (!string.IsNullOrEmpty(data.tagLine))
				{
					xml.AppendLine("        <Tagline>" + escapeXml(data.tagLine) + "</Tagline>");
				}
				if (!string.IsNullOrEmpty(data.companyName))
				{
					xml.AppendLine("        <CompanyName>" + escapeXml(data.companyName) + "</CompanyName>");
				}
				if (!string.IsNullOrEmpty(data.welcomeMessage))
				{
					xml.AppendLine("        <WelcomeMessage>" + escapeXml(data.welcomeMessage) + "</WelcomeMessage>");
				}
				if (!string.IsNullOrEmpty(data.returnURL))
				{
					xml.AppendLine("        <ReturnURL>" + escapeXml(data.returnURL) + "</ReturnURL>");
				}
				if (!string.IsNullOrEmpty(data.returnURLTitle))
				{
					xml.AppendLine("        <ReturnURLTitle>" + escapeXml(data.returnURLTitle) + "</ReturnURLTitle>");
				}
				xml.AppendLine("    </TransactionSetup>");
			}

			// Completions still carry the address block, while reversals, voids and card credits
			// omit it. `AddressEditAllowed` is always written inside it; every other address field
			// is optional.
			if ((!isReversal) && (!isVoid) && (!isCardCredit))
			{
				// Address
				xml.AppendLine("    <Address>");
				xml.Append("        <AddressEditAllowed>").Append((data.addressEditAllowed ? "1" : "0")).AppendLine("</AddressEditAllowed>");
				if (!string.IsNullOrEmpty(data.billingName))
				{
					xml.AppendLine("        <BillingName>" + escapeXml(data.billingName) + "</BillingName>");
				}
				if (!string.IsNullOrEmpty(data.billingEmail))
				{
					xml.AppendLine("        <BillingEmail>" + escapeXml(data.billingEmail) + "</BillingEmail>");
				}
				if (!string.IsNullOrEmpty(data.billingPhone))
				{
					xml.AppendLine("        <BillingPhone>" + escapeXml(data.billingPhone) + "</BillingPhone>");
				}
				if (!string.IsNullOrEmpty(data.billingAddress1))
				{
					xml.AppendLine("        <BillingAddress1>" + escapeXml(data.billingAddress1) + "</BillingAddress1>");
				}
				if (!string.IsNullOrEmpty(data.billingAddress2))
				{
					xml.AppendLine("        <BillingAddress2>" + escapeXml(data.billingAddress2) + "</BillingAddress2>");
				}
				if (!string.IsNullOrEmpty(data.billingCity))
				{
					xml.AppendLine("        <BillingCity>" + escapeXml(data.billingCity) + "</BillingCity>");
				}
				if (!string.IsNullOrEmpty(data.billingState))
				{
					xml.AppendLine("        <BillingState>" + escapeXml(data.billingState) + "</BillingState>");
				}
				if (!string.IsNullOrEmpty(data.billingZipcode))
				{
					xml.AppendLine("        <BillingZipcode>" + escapeXml(data.billingZipcode) + "</BillingZipcode>");
				}
				if (!string.IsNullOrEmpty(data.shippingPhone))
				{
					xml.AppendLine("        <ShippingPhone>" + escapeXml(data.shippingPhone) + "</ShippingPhone>");
				}
				if (!string.IsNullOrEmpty(data.shippingEmail))
				{
					xml.AppendLine("        <ShippingEmail>" + escapeXml(data.shippingEmail) + "</ShippingEmail>");
				}
				if (!string.IsNullOrEmpty(data.shippingAddress1))
				{
					xml.AppendLine("        <ShippingAddress1>" + escapeXml(data.shippingAddress1) + "</ShippingAddress1>");
				}
				if (!string.IsNullOrEmpty(data.shippingAddress2))
				{
					xml.AppendLine("        <ShippingAddress2>" + escapeXml(data.shippingAddress2) + "</ShippingAddress2>");
				}
				if (!string.IsNullOrEmpty(data.shippingCity))
				{
					xml.AppendLine("        <ShippingCity>" + escapeXml(data.shippingCity) + "</ShippingCity>");
				}
				if (!string.IsNullOrEmpty(data.shippingState))
				{
					xml.AppendLine("        <ShippingState>" + escapeXml(data.shippingState) + "</ShippingState>");
				}
				if (!string.IsNullOrEmpty(data.shippingZipcode))
				{
					xml.AppendLine("        <ShippingZipcode>" + escapeXml(data.shippingZipcode) + "</ShippingZipcode>");
				}
				if (!string.IsNullOrEmpty(data.shippingName))
				{
					xml.AppendLine("        <ShippingName>" + escapeXml(data.shippingName) + "</ShippingName>");
				}
				xml.AppendLine("    </Address>");
			}
			// Transaction

			xml.AppendLine("    <Transaction>");

			// A reversal gets `ReversalType` only when it also has a transaction ID, matching the
			// condition under which the ID itself is written just below.
			if (isReversal && !string.IsNullOrEmpty(data.transactionID))
			{
				xml.AppendLine("        <ReversalType>1</ReversalType>");
			}
			// The original transaction ID is sent only for completion, reversal and void. A setup
			// or credit never references one, even if `data.transactionID` is filled.
			if ((isCompletion || isReversal || isVoid) && !string.IsNullOrEmpty(data.transactionID))
			{
				xml.AppendLine("        <TransactionID>" + escapeXml(data.transactionID) + "</TransactionID>");
			}
			if (!string.IsNullOrEmpty(data.amount))
			{
				// The amount is parsed and reformatted in the current culture to exactly two
				// decimals, then stored back into `data`. For example, "7.5" becomes "7.50", and
				// `amountWithPoint` then guarantees a point on the wire.
				data.amount = String.Format("{0:F2}", Decimal.Parse(data.amount));
				xml.Append("        <TransactionAmount>").Append(amountWithPoint(data.amount)).AppendLine("</TransactionAmount>");
			}
			xml.Append("        <ReferenceNumber>");
			if (data.referenceNumber == null || data.referenceNumber.Length == 0)
			{
				// An empty reference number is replaced by two random eight-digit values joined
				// together, giving sixteen digits. `Next`'s upper bound is exclusive, so each half
				// runs from 10000000 to 99999998.
				Random rd3 = new Random();
				data.referenceNumber = rd3.Next(10000000, 99999999).ToString() + rd3.Next(10000000, 99999999).ToString();
			}
			xml.Append(escapeXml(data.referenceNumber));
			xml.AppendLine("</ReferenceNumber>");
			xml.Append("        <TicketNumber>");
			// An empty ticket number becomes a random six-digit value from 100000 to 999998, also
			// written back to `data`.
			if (data.ticketNumber == null || data.ticketNumber.Length == 0)
			{
				Random rd2 = new Random();
				data.ticketNumber = rd2.Next(100000, 999999).ToString();
			}
			xml.Append(escapeXml(data.ticketNumber));
			xml.AppendLine("</TicketNumber>");
			xml.AppendLine("        <MarketCode>3</MarketCode>"); // 1=retail, 3=moto, 5=ecommerce
			// `declinePartial` inverts into the flag: true sends 0 and false sends 1. The flag is
			// present in every request this method builds.
			if (data.declinePartial)
			{
				xml.AppendLine("        <PartialApprovedFlag>0</PartialApprovedFlag>");
			}
			else
			{
				xml.AppendLine("        <PartialApprovedFlag>1</PartialApprovedFlag>");
			}
			if (data.duplicateCheckDisable)
			{
				xml.AppendLine("        <DuplicateCheckDisableFlag>1</DuplicateCheckDisableFlag>");
			}
			if (data.duplicateOverride)
			{
				xml.AppendLine("        <DuplicateOverrideFlag>1</DuplicateOverrideFlag>");
			}
			if (!string.IsNullOrEmpty(data.merchantSuppliedTransactionID))
			{
				xml.AppendLine("        <MerchantSuppliedTransactionID>" + escapeXml(data.merchantSuppliedTransactionID) + "</MerchantSuppliedTransactionID>");
			}
			if (!string.IsNullOrEmpty(data.salesTax))
			{
				xml.AppendLine("        <SalesTaxAmount>" + escapeXml(data.salesTax) + "</SalesTaxAmount>");
			}
			if (!string.IsNullOrEmpty(data.tip))
			{
				xml.AppendLine("        <TipAmount>" + escapeXml(data.tip) + "</TipAmount>");
			}
			if (!string.IsNullOrEmpty(data.cashBack))
			{
				xml.AppendLine("        <CashBackAmount>" + escapeXml(data.cashBack) + "</CashBackAmount>");
			}
			if (!string.IsNullOrEmpty(data.commercialCardCustomerCode))
			{
				xml.AppendLine("        <CommercialCardCustomerCode>" + escapeXml(data.commercialCardCustomerCode) + "</CommercialCardCustomerCode>");
			}
			xml.AppendLine("    </Transaction>");
			// Terminal
			xml.AppendLine("    <Terminal>");
			xml.Append("        <TerminalID>");
			// allow custom terminal ID to take override.
			if (data.terminalID == null || data.terminalID.Length == 0)
			{
				// A missing terminal ID or lane number defaults to "0001", and that default is
				// also stored back into `data`.
				data.terminalID = "0001";
			}
			xml.Append(escapeXml(data.terminalID));
			xml.AppendLine("</TerminalID>");
			xml.Append("        <LaneNumber>");
			// allow custom lane number to take override.
			if (data.laneNumber == null || data.laneNumber.Length == 0)
			{
				data.laneNumber = "0001";
			}
			xml.Append(escapeXml(data.laneNumber));
			xml.AppendLine("</LaneNumber>");
			xml.AppendLine("        <TerminalCapabilityCode>5</TerminalCapabilityCode>");
			xml.AppendLine("        <TerminalEnvironmentCode>6</TerminalEnvironmentCode>");
			xml.AppendLine("        <CardPresentCode>3</CardPresentCode>");
			// `CVVPresenceCode` follows the same `cvvRequired` setting used for `CVVRequired` in
			// the setup section, so the two stay consistent.
			if (data.cvvRequired)
			{
				xml.AppendLine("        <CVVPresenceCode>2</CVVPresenceCode>");
			}
			else
			{
				xml.AppendLine("        <CVVPresenceCode>0</CVVPresenceCode>");
			}
			xml.AppendLine("        <CardInputCode>4</CardInputCode>");
			xml.AppendLine("        <CardholderPresentCode>7</CardholderPresentCode>");
			xml.AppendLine("        <MotoECICode>7</MotoECICode>"); // 1=one-time purchase, 2=Recurring, 7=secure ecommerce
			xml.AppendLine("        <TerminalType>2</TerminalType>");

			xml.AppendLine("    </Terminal>");
			// The payment-account block is appended after `Terminal`. It always carries
			// `PaymentAccountType` 0, and the ID and reference number only when they are
			// non-empty.
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE || data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_UPDATE)
			{
				xml.AppendLine("    <PaymentAccount>");
				if (!string.IsNullOrEmpty(data.paymentAccountID))
				{
					xml.AppendLine("        <PaymentAccountID>" + escapeXml(data.paymentAccountID) + "</PaymentAccountID>");
				}
				if (!string.IsNullOrEmpty(data.paymentAccountReferenceNumber))
				{
					xml.AppendLine("        <PaymentAccountReferenceNumber>" + escapeXml(data.paymentAccountReferenceNumber) + "</PaymentAccountReferenceNumber>");
				}
				xml.AppendLine("        <PaymentAccountType>0</PaymentAccountType>"); // Default, just always give 0
				xml.AppendLine("    </PaymentAccount>");
			}
			// The closing tag reuses `theTag`, so the root element always matches whichever tag
			// was chosen above.
			xml.Append("</" + theTag + ">");

			return xml.ToString();
		}

		/// <summary>
		/// Builds the JSON body for a follow-up on an earlier transaction. Only the completion,
		/// void, partial or full reversal, and return types produce fields; any other type yields
		/// just an empty object. A null `data` returns an empty string.
		/// </summary>
		public string worldNetJSONCompletion(WorldPayData data)
		{
			if (data == null)
			{
				return "";
			}

			StringBuilder json = new StringBuilder();
			// The amount is normalised only when present, because void and reversal bodies do not
			// include one.
			if (!string.IsNullOrEmpty(data.amount))
				data.amount = String.Format("{0:F2}", Decimal.Parse(data.amount));
			json.AppendLine("{");
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION)
			{

				json.Append("\"operator\": \"");
				// A blank operator is replaced by a fixed default name, and the same fallback is
				// repeated in each branch below.
				if (string.IsNullOrEmpty(data.theTperator))
					json.Append("VP3300");
				else
					json.Append(escapeJson(data.theTperator));
				json.AppendLine("\",");
				json.Append("\"terminal\": \"");
				// The terminal value is taken from `accountID`. The amount is written unquoted, so
				// it appears in the JSON as a number such as 12.50.
				json.Append(data.accountID);
				json.AppendLine("\",");
				json.Append("   \"captureAmount\": ");
				json.AppendLine(amountWithPoint(data.amount));
			}
			// Void and reversal bodies carry only the operator, so that line ends without a
			// trailing comma.
			if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL)
            {
				json.Append("\"operator\": \"");
				if (string.IsNullOrEmpty(data.theTperator))
					json.Append("VP3300");
				else
					json.Append(escapeJson(data.theTperator));
				json.AppendLine("\"");
			}
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN)
			{
				json.Append("\"operator\": \"");
				if (string.IsNullOrEmpty(data.theTperator))
					json.Append("VP3300");
				else
					json.Append(escapeJson(data.theTperator));
				json.AppendLine("\",");
				json.Append("\"refundReason\": \"");
				// With no reason given, one is built from the transaction ID. For example, ID
				// "ABC" gives "Refund for ABC", which is then escaped.
				if (string.IsNullOrEmpty(data.refundReason))
					json.Append(escapeJson("Refund for " + data.transactionID));
				else
					json.Append(escapeJson(data.refundReason));
				json.AppendLine("\",");
				json.Append("   \"refundAmount\": ");
				json.AppendLine(amountWithPoint(data.amount));
			}
			json.AppendLine("}");

			return json.ToString();
		}

		/// <summary>
		/// Builds the JSON body for a new card-present transaction from raw reader data. The
		/// currency is fixed to USD, and the order ID is the reference number. The capture and sale
		/// flags are both true only for a sale.
		/// </summary>
		public string worldNetJSON(WorldPayData data)
		{
			if (data == null)
			{
				return "";
			}

			StringBuilder json = new StringBuilder();
			// This parse has no empty check, so `data.amount` must already hold a decimal string
			// readable in the current culture.
			data.amount = String.Format("{0:F2}", Decimal.Parse(data.amount));
			json.AppendLine("{");
			json.AppendLine("\"channel\": \"POS\",");
			json.Append("\"terminal\": \"");
			json.Append(data.accountID);
			json.AppendLine("\",");
			json.AppendLine("\"order\": {");
			json.Append("   \"orderId\": \"");
			json.Append(data.referenceNumber);
			json.AppendLine("\",");
			json.AppendLine("   \"currency\": \"USD\",");
			json.Append("   \"totalAmount\": ");
			json.AppendLine(amountWithPoint(data.amount));
			json.AppendLine("},");
			json.AppendLine("\"customerAccount\": {");
			json.AppendLine("   \"payloadType\": \"RAW\",");
			json.AppendLine("   \"device\": {");
			json.AppendLine("      \"type\": \"VP3300_KEM\",");
			json.AppendLine("      \"category\": \"UNATTENDED\",");
			json.Append("      \"serialNumber\": \"");
			json.Append(data.serialNumber);
			json.AppendLine("\"");
			json.AppendLine("   },");
			json.Append("   \"rawData\": \"");
			// The raw card data is upper-cased so that the hex sequence "FFF208" is replaced
			// whatever its case, then the whole string is lower-cased again. A null `cardData`
			// would fail here.
			json.Append(data.cardData.ToUpper().Replace("FFF208", "9F1E08").ToLower());
			json.AppendLine("\"");
			json.AppendLine("},");
			json.AppendLine("\"autoCapture\": ");
			// Any type other than sale sends `false` for both `autoCapture` and `processAsSale`.
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_SALE)
			{
				json.AppendLine("true,");
			}
			else
			{
				json.AppendLine("false,");
			}
			json.Append("\"processAsSale\": ");
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_SALE)
			{
				json.AppendLine("true");
			}
			else
			{
				json.AppendLine("false");
			}
			json.AppendLine("}");

			return json.ToString();
		}

		// function to prepare the XML request string
		// data --> structure
		// true/false to include partial Approval
		public string worldPayXML(WorldPayData data, bool partialApproval = true)
		{
			// `cardIsClustered` records whether a stored payment account ID is used instead of
			// card data. When true, it forces a fixed set of terminal and transaction codes below.
			bool cardIsClustered = false;
			if (data == null)
			{
				return "";
			}
			// JSON-routed requests leave before any of the null normalisation below, so
			// `worldNetJSON` sees the fields exactly as the caller set them.
			if(data.isWorldNet == true)
            {
				return worldNetJSON(data);
            }
			// Nulls are turned into empty strings so the later length checks and escaping never
			// meet null. Because of this, `referenceNumber` and `ticketNumber` are regenerated
			// only because they are empty.
			if (data.ticketNumber == null)
			{
				data.ticketNumber = "";
			}
			if (data.referenceNumber == null)
			{
				data.referenceNumber = "";
			}
			if (data.cardData == null)
			{
				data.cardData = "";
			}
			if (data.cardData == null)
			{
				data.cardData = "";
			}
			if (data.terminalID == null)
			{
				data.terminalID = "";
			}
			if (data.amount == null)
			{
				data.amount = "";
			}
			if (data.accountID == null)
			{
				data.accountID = "";
			}
			if (data.accountToken == null)
			{
				data.accountToken = "";
			}
			if (data.acceptorID == null)
			{
				data.acceptorID = "";
			}
			// After normalisation, an absent amount is the empty string, and `Decimal.Parse`
			// throws `FormatException` on it. A usable amount is therefore a precondition of this
			// method.
			data.amount = String.Format("{0:F2}", Decimal.Parse(data.amount));
			StringBuilder xml = new StringBuilder();
			string theTag = "CreditCardAuthorization";
			// The tag is decided by successive overrides, where later checks win. The
			// payment-account sale and authorization setup methods override whatever tag
			// `transactionType` selected.
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_CREDIT)
			{
				theTag = "CreditCardCredit";
			}
			if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_SALE ||
				data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_FINISH ||
				data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_START)
			{
				theTag = "CreditCardSale";
			}
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_SALE)
			{
				theTag = "CreditCardSale";
			}
			if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_AUTHORIZATION)
			{
				theTag = "CreditCardAuthorization";
			}
			/* begin transaction request */
			xml.Append('<').Append(theTag).Append(" xmlns=\"https://transaction.elementexpress.com\">").AppendLine();
			xml.AppendLine("    <Credentials>");
			xml.Append("        <AccountID>").Append(escapeXml(data.accountID)).AppendLine("</AccountID>");
			xml.Append("        <AccountToken>").Append(escapeXml(data.accountToken)).AppendLine("</AccountToken>");
			xml.Append("        <AcceptorID>").Append(escapeXml(data.acceptorID)).AppendLine("</AcceptorID>");
			xml.AppendLine("    </Credentials>");
			xml.AppendLine("    <Application>");
			xml.Append("        <ApplicationID>").Append(applicationID).AppendLine("</ApplicationID>");
			xml.AppendLine("        <ApplicationName>MilaRex Common L2</ApplicationName>");
			xml.AppendLine("        <ApplicationVersion>1.00</ApplicationVersion>");
			xml.AppendLine("     </Application>");

			// A non-empty payment account ID replaces the `Card` element entirely. In that case,
			// none of the card or EMV fields are sent.
			if (!string.IsNullOrEmpty(data.paymentAccountID))
			{
				cardIsClustered = true;

				xml.AppendLine("    <PaymentAccount>");
				if (!string.IsNullOrEmpty(data.paymentAccountID))
				{
					xml.AppendLine("        <PaymentAccountID>" + escapeXml(data.paymentAccountID) + "</PaymentAccountID>");
				}
				if (!string.IsNullOrEmpty(data.paymentAccountReferenceNumber))
				{
					xml.AppendLine("        <PaymentAccountReferenceNumber>" + escapeXml(data.paymentAccountReferenceNumber) + "</PaymentAccountReferenceNumber>");
				}
				xml.AppendLine("        <PaymentAccountType>0</PaymentAccountType>"); // Default, just always give 0
				xml.AppendLine("    </PaymentAccount>");
			}
			else
			{
				cardIsClustered = false;
			// Card
			xml.AppendLine("    <Card>");
			// The card sources are tried in a fixed order: `emvDataTrack1`, then `cardData`, then
			// `emvData`. Because `cardData` is never null here, EMV data is used only when both
			// earlier sources are empty. With all three empty, the `Card` element is written with
			// no content.
			if (data.emvDataTrack1 != null && data.emvDataTrack1.Length > 0)
			{
				xml.Append("        <EncryptedTrack2Data>");
				xml.Append(escapeXml(data.emvDataTrack1));
				xml.AppendLine("</EncryptedTrack2Data>");
				xml.Append("        <CardDataKeySerialNumber>");
				xml.Append(escapeXml(data.emvDataKSN));
				xml.AppendLine("</CardDataKeySerialNumber>");
				xml.AppendLine("        <EncryptedFormat>0</EncryptedFormat>");
			}
			else if (data.cardData != null && data.cardData.Length > 0)
			{
				// Raw card data is sent as magneprint data with encrypted format 4. The EMV
				// branches use format 0, or an EMV format of 1.
				xml.Append("        <MagneprintData>");
				xml.Append(escapeXml(data.cardData));
				xml.AppendLine("</MagneprintData>");
				xml.AppendLine("        <EncryptedFormat>4</EncryptedFormat>");
			}
			else if (data.emvData != null && data.emvData.Length > 0)
			{
				// This branch sends the EMV blob and its key serial number. The encrypted EMV
				// element is filled from `emvDataTrack2`, not `emvData`.
				xml.Append("        <EMVData>");
				xml.Append(escapeXml(data.emvData));
				xml.AppendLine("</EMVData>");
				xml.Append("        <EMVDataKeySerialNumber>");
				xml.Append(escapeXml(data.emvDataKSN));
				xml.AppendLine("</EMVDataKeySerialNumber>");
				xml.AppendLine("        <EncryptedEMVFormat>1</EncryptedEMVFormat>");
				xml.Append("        <EncryptedEMVData>");
				xml.Append(escapeXml(data.emvDataTrack2));
				xml.AppendLine("</EncryptedEMVData>");
			}
			xml.AppendLine("    </Card>");
			}
			// transaction
			xml.AppendLine("    <Transaction>");
			xml.Append("        <TransactionAmount>").Append(amountWithPoint(data.amount)).AppendLine("</TransactionAmount>");
			// For a stored account, the market code is forced to e-commerce and written back into
			// `data`, overriding any value the caller set.
			if (cardIsClustered)
            {
				data.marketCode = MARKET_CODE.MARKET_CODE_ECOMMERCE;
            }
			xml.Append("        <MarketCode>").Append((int)data.marketCode).AppendLine("</MarketCode>"); // 1=retail, 3=moto, 5=ecommerce
			xml.Append("        <ReferenceNumber>");
			// With nulls already mapped to empty strings, generation runs only for an empty value:
			// a sixteen-digit reference and a six-digit ticket, both stored back into `data`.
			if (data.referenceNumber == null || data.referenceNumber.Length == 0)
			{
				Random rd3 = new Random();
				data.referenceNumber = rd3.Next(10000000, 99999999).ToString() + rd3.Next(10000000, 99999999).ToString();
			}
			xml.Append(escapeXml(data.referenceNumber));
			xml.AppendLine("</ReferenceNumber>");
			xml.Append("        <TicketNumber>");
			if (data.ticketNumber == null || data.ticketNumber.Length == 0)
			{
				Random rd2 = new Random();
				data.ticketNumber = rd2.Next(100000, 999999).ToString();
			}
			xml.Append(escapeXml(data.ticketNumber));
			xml.AppendLine("</TicketNumber>");


			// HostedIFrame transaction fails if XmlPartialApprovedFlag specfied to 1
			if (!partialApproval)
			{
				// The hosted path calls this method with `partialApproval` false, which sends 0
				// regardless of `declinePartial`. Otherwise, `declinePartial` true also sends 0.
				xml.AppendLine("        <PartialApprovedFlag>0</PartialApprovedFlag>");
			}
			else if (data.declinePartial)
			{
				xml.AppendLine("        <PartialApprovedFlag>0</PartialApprovedFlag>");
			}
			else
			{
				xml.AppendLine("        <PartialApprovedFlag>1</PartialApprovedFlag>");
			}
			// Stored-account transactions always disable the duplicate check and set the override,
			// whatever the caller's two flags say.
			if (data.duplicateCheckDisable || cardIsClustered)
			{
				xml.AppendLine("        <DuplicateCheckDisableFlag>1</DuplicateCheckDisableFlag>");
			}
			if (data.duplicateOverride || cardIsClustered)
			{
				xml.AppendLine("        <DuplicateOverrideFlag>1</DuplicateOverrideFlag>");
			}
			xml.AppendLine("        <PaymentType>0</PaymentType>");

			// `SubmissionType` is 2 for a stored account and 0 for card data.
			if (cardIsClustered)
            {
				xml.AppendLine("        <SubmissionType>2</SubmissionType>");
			}
			else
            {
				xml.AppendLine("        <SubmissionType>0</SubmissionType>");
			}

			xml.AppendLine("        <NetworkTransactionID></NetworkTransactionID>"); // Opterational but do not remove, scope use only
			xml.AppendLine("    </Transaction>");
			// Terminal
			xml.AppendLine("    <Terminal>");
			xml.Append("        <TerminalID>");
			// allow custom terminal ID to take override.
			if (data.terminalID == null || data.terminalID.Length == 0)
			{
				data.terminalID = "0001";
			}
			xml.Append(escapeXml(data.terminalID));
			xml.AppendLine("</TerminalID>");

			if (cardIsClustered)
            {
				data.terminalType = TERMINAL_TYPE.TERMINAL_TYPE_ECOMMERCE;
            }
			// For a stored account, the terminal type and capability code are overwritten in
			// `data` before being written, so the caller's values are lost for this request.
			xml.Append("        <TerminalType>").Append((int)data.terminalType).AppendLine("</TerminalType>");
			if (cardIsClustered)
            {
				data.terminalCapabilityCode = TERMINAL_CAPABILITY_CODE.TERMINAL_CAPABILITY_CODE_KEY_ENTERED;
            }

			xml.Append("        <TerminalCapabilityCode>").Append((int)data.terminalCapabilityCode).AppendLine("</TerminalCapabilityCode>");
			xml.Append("        <TerminalEnvironmentCode>");
			// The environment code follows a priority: a stored account writes 6, then the
			// class-level `isCTLS` writes 2, and otherwise the value in `data` is used.
			if (cardIsClustered)
            {
				xml.Append(6);
            }
			else if (isCTLS)
			{
				xml.Append(2);
			}
			else
			{
				xml.Append((int)data.terminalEnvironmentCode);
			}
			xml.AppendLine("</TerminalEnvironmentCode>");
			xml.Append("        <CardPresentCode>").Append((int)data.cardPresentCode).AppendLine("</CardPresentCode>");
			xml.AppendLine("        <CVVPresenceCode>0</CVVPresenceCode>");
			xml.Append("        <CardInputCode>");
			// The input code is chosen by priority: a stored account gives 4, track-one EMV data
			// gives 3, contactless gives 7, and otherwise `data.cardInputCode` is used. For
			// example, a contactless read that also carried `emvDataTrack1` sends 3, not 7.
			if (cardIsClustered)
            {
				xml.Append(4);
			}
			else if (data.emvDataTrack1 != null && data.emvDataTrack1.Length > 0)
			{
				xml.Append(3);
			}
			else if (isCTLS)
			{
				xml.Append(7);
			}
			else
			{
				xml.Append((int)data.cardInputCode);
			}
			xml.AppendLine("</CardInputCode>");
			if (cardIsClustered)
            {
				data.cardHolderPresent = CARD_HOLDER_PRESENT_CODE.CARD_HOLDER_PRESENT_CODE_ECOMMERCE;
            }
			xml.Append("        <CardholderPresentCode>").Append((int)data.cardHolderPresent).AppendLine("</CardholderPresentCode>");
			// `MotoECICode` is 7 for a stored account and 1 otherwise. The market code comment
			// above lists other code meanings, not these.
			if (cardIsClustered)
			{
				xml.AppendLine("        <MotoECICode>7</MotoECICode>");
			}
			else
			{
				xml.AppendLine("        <MotoECICode>1</MotoECICode>");
			}

			// contactless required tags
			if (isCTLS)
			{
				// Contactless requests query the device identified by `data.deviceID` for its
				// kernel version and model. Either value left null by the call is sent as an empty
				// element.
				String kernelVersion = null;
				IDT_Device.SharedController.emv_getEMVKernelVersion(ref kernelVersion, data.deviceID);
				String model = null;
				IDT_Device.SharedController.config_getModelNumber(ref model, data.deviceID);
				if (kernelVersion == null)
				{
					kernelVersion = "";
				}
				else
				{
					// Only the dotted number is kept from the kernel text, prefixed with "V". For
					// example, "kernel 2.1.3" becomes "V2.1.3". If no dotted number is found, the
					// value sent is just "V".
					kernelVersion = "V" + extractVersionString(kernelVersion);
				}
				xml.Append("        <TerminalEMVKernelVersion>").Append(escapeXml(kernelVersion)).AppendLine("</TerminalEMVKernelVersion>");
				if (model == null)
				{
					model = "";
				}
				xml.Append("        <TerminalModel>").Append(escapeXml(model)).AppendLine("</TerminalModel>");
				xml.AppendLine("        <TerminalPinCapability>2</TerminalPinCapability>");
			}

			xml.AppendLine("    </Terminal>");
			xml.AppendLine("    <ExtendedParameters>");
			xml.AppendLine("	   </ExtendedParameters>");
			xml.Append("</").Append(theTag).AppendLine(">");
			return xml.ToString();
		}

		/// <summary>
		/// Returns the first dotted number in `str`, preferring four parts, then three, then two,
		/// and returns "" when none match. Because each pattern is searched over the whole string,
		/// "a 7.8 b 1.2.3" yields "1.2.3", not the earlier "7.8".
		/// </summary>
		public static string extractVersionString(String str)
		{
			if (str == null || str.Length == 0)
			{
				return "";
			}
			Regex rx = new Regex(@"\d+\.\d+\.\d+\.\d+");
			string found = rx.Match(str).Value;
			if (found.Length == 0)
			{
				Regex r = new Regex(@"\d+\.\d+\.\d+");
				found = r.Match(str).Value;
			}
			if (found.Length == 0)
			{
				Regex ry = new Regex(@"\d+\.\d+");
				found = ry.Match(str).Value;
			}
			return found;
		}

		private static string escapeXml(object value)
		{
			// `SecurityElement.Escape` replaces `<`, `>`, `"`, `'` and `&` with entities. Taking
			// `object` lets callers pass non-string values, which are converted with `ToString`
			// first.
			return value == null ? null : SecurityElement.Escape(value.ToString());
		}

		// The host reads the amount with a point, whatever the machine's decimal mark.
		private static string amountWithPoint(string amount)
		{
			// For example, under a culture whose separator is a comma, "12,50" becomes "12.50". A
			// null amount stays null.
			return amount?.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
		}

		private static string escapeJson(string value)
		{
			if (value == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < 0x20)
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

	}

}
