/*
 * Holds one firm's record for SQLite, keyed by Id: address parts, up to five phone numbers with
 * codes, two emails, descriptive text fields and image bytes. Properties marked Ignore are not
 * mapped to columns; they build display strings from the stored parts on each read. Every composed
 * getter skips parts that are null, empty or whitespace, so it returns an empty string rather than
 * null when nothing is set.
 */
using System;
using SQLite;
using BeldeZo;

namespace BeldeZo.Data
{
	public class Firm
	{
        // Primary
		[PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

        #region Communication Info

		public string Address1 { get; set; }

		public string Address2 { get; set; }

		public string District { get; set; }

		public string City { get; set; }
        
		public string PostalCode { get; set; }

		public string Phone1Code { get; set; }
        
		public string Phone1 { get; set; }

		public string Phone2Code { get; set; }
        
		public string Phone2 { get; set; }

		public string Phone3Code { get; set; }
        
		public string Phone3 { get; set; }

		public string Phone4Code { get; set; }
        
		public string Phone4 { get; set; }

		public string Phone5Code { get; set; }
        
		public string Phone5 { get; set; }

		public string Email1 { get; set; }

		public string Email2 { get; set; }

        #endregion

        #region Detail

		public string Sector { get; set; }

		/// <summary>
		/// Zero when never assigned, since an int defaults to zero; no range is enforced.
		/// </summary>
		public int FoundationYear { get; set; }

		public string Brands { get; set; }

		public string Certificates { get; set; }

		public string ExportingCountries { get; set; }

		public string ImportingCountries { get; set; }

		public string ProductionCapacity { get; set; }
        
		public string Products { get; set; }
        
		public string RawMaterials { get; set; }
        
		public string WebAddress { get; set; }

		/// <summary>
		/// Raw image bytes stored in the row; null when absent.
		/// </summary>
		public byte[] Logo { get; set; }

		public byte[] Banner { get; set; }

		public byte[] Product1 { get; set; }

		public byte[] Product2 { get; set; }

		public byte[] Product3 { get; set; }
        
        #endregion

        #region Properties

        /// <summary>
        /// Ignore keeps this computed value out of the table schema, so it is never stored and is
        /// rebuilt from the parts on every read.
        /// </summary>
        [Ignore]
        public string Address
        {
            // Appends Address1, Address2, District, PostalCode and City in that order, each
            // nonblank part followed by a space except City. Example: Address1 "A", District "B",
            // City blank gives "A B " with a trailing space; all blank gives an empty string.
            get
            {
                string result = string.Empty;
                if(!String.IsNullOrWhiteSpace(Address1))
                {result += Address1 + " ";}
                if(!String.IsNullOrWhiteSpace(Address2))
                {result += Address2 + " ";}
                if(!String.IsNullOrWhiteSpace(District))
                {result += District + " ";}
                if(!String.IsNullOrWhiteSpace(PostalCode))
                {result += PostalCode + " ";}
                if(!String.IsNullOrWhiteSpace(City))
                {result += City;}
                return result;
            }
        }

        /// <summary>
        /// Code and number joined by one space. Example: Phone1Code "12" and Phone1 "345" give "12
        /// 345"; a blank code gives "345"; a blank number leaves "12 " with a trailing space.
        /// </summary>
        [Ignore]
        public string Phone1WithCode
        {
            get
            {
                string result = string.Empty;
                if (!String.IsNullOrWhiteSpace(Phone1Code))
                { result += Phone1Code  + " ";}
                if (!String.IsNullOrWhiteSpace(Phone1))
                { result += Phone1; }
                return result;
            }
        }

        /// <summary>
        /// Same rule as Phone1WithCode, applied to Phone2Code and Phone2.
        /// </summary>
        [Ignore]
        public string Phone2WithCode
        {
            get
            {
                string result = string.Empty;
                if (!String.IsNullOrWhiteSpace(Phone2Code))
                {result += Phone2Code + " ";}
                if (!String.IsNullOrWhiteSpace(Phone2))
                {result += Phone2;}
                return result;
            }
        }

        /// <summary>
        /// Same rule as Phone1WithCode, applied to Phone3Code and Phone3.
        /// </summary>
        [Ignore]
        public string Phone3WithCode
        {
            get
            {
                string result = string.Empty;
                if (!String.IsNullOrWhiteSpace(Phone3Code))
                { result += Phone3Code + " "; }
                if (!String.IsNullOrWhiteSpace(Phone3))
                { result += Phone3; }
                return result;
            }
        }

        /// <summary>
        /// Same rule as Phone1WithCode, applied to Phone4Code and Phone4.
        /// </summary>
        [Ignore]
        public string Phone4WithCode
        {
            get
            {
                string result = string.Empty;
                if (!String.IsNullOrWhiteSpace(Phone4Code))
                { result += Phone4Code + " "; }
                if (!String.IsNullOrWhiteSpace(Phone4))
                { result += Phone4; }
                return result;
            }
        }

        /// <summary>
        /// Same rule as Phone1WithCode, applied to Phone5Code and Phone5.
        /// </summary>
        [Ignore]
        public string Phone5WithCode
        {
            get
            {
                string result = string.Empty;
                if (!String.IsNullOrWhiteSpace(Phone5Code))
                { result += Phone5Code + " "; }
                if (!String.IsNullOrWhiteSpace(Phone5))
                { result += Phone5; }
                return result;
            }
        }

        #endregion

    }
}
