-- The database both parts share (PostgreSQL): a table for every set of EInvoiceEntities.

-- The given SQL of Utility.InsertHeader passes every text field as text; as SQL Server did, a
-- text value goes into the integer and bit columns, an empty one as 0.
CREATE FUNCTION text_to_integer(text) RETURNS integer AS $$ SELECT int4in(textout(COALESCE(NULLIF(btrim($1), ''), '0'))) $$ LANGUAGE sql IMMUTABLE;
CREATE CAST (text AS integer) WITH FUNCTION text_to_integer(text) AS ASSIGNMENT;
CREATE FUNCTION text_to_boolean(text) RETURNS boolean AS $$ SELECT boolin(textout(COALESCE(NULLIF(btrim($1), ''), '0'))) $$ LANGUAGE sql IMMUTABLE;
CREATE CAST (text AS boolean) WITH FUNCTION text_to_boolean(text) AS ASSIGNMENT;

CREATE TABLE "ASNResponses" (
    "Id" serial NOT NULL,
    "InvoiceNo" varchar,
    "InvoiceDate" timestamp,
    "CompCode" integer,
    "POREFR" varchar,
    "SLNO" varchar,
    "INV_NO" varchar,
    "ASNNO" varchar,
    "QTY" varchar,
    "ERROR" varchar,
    "Response" varchar,
    "IsSuccess" boolean,
    "CreatedById" integer,
    "CreatedByDate" timestamp,
    PRIMARY KEY ("Id")
);

CREATE TABLE "Authentications" (
    "Id" serial NOT NULL,
    "AuthToken" varchar,
    "TokenExpiry" timestamp NOT NULL,
    "SEK" varchar,
    "GSTIN" varchar,
    PRIMARY KEY ("Id")
);

CREATE TABLE "CompanyMasters" (
    "Company" integer NOT NULL,
    "Description" varchar,
    "CreatedDate" timestamp NOT NULL,
    "ModifiedDate" timestamp,
    PRIMARY KEY ("Company")
);

CREATE TABLE "DigitalSignatureDocuments" (
    "Id" serial NOT NULL,
    t_comp integer NOT NULL,
    "FileName" varchar,
    "Password" varchar,
    "UploadedOn" timestamp,
    PRIMARY KEY ("Id")
);

CREATE TABLE "Dispatch_Details" (
    id serial NOT NULL,
    "Name_of_entity" varchar,
    "Address1" varchar,
    "Address2" varchar,
    "Address3" varchar,
    "Place" varchar,
    "State_Code" varchar,
    "Pincode" varchar,
    "ContactNo" varchar,
    "FAX" varchar,
    "State_Name" varchar,
    "Webaddress" varchar,
    "entityGSTN" varchar,
    "CIN" varchar,
    "LocationCode" varchar,
    "EmailAddress" varchar,
    PRIMARY KEY (id)
);

CREATE TABLE "ErpLogHistories" (
    "Id" serial NOT NULL,
    "RRN" numeric NOT NULL,
    "Document_Type" varchar,
    "Document_Number" varchar,
    "Document_Date" varchar,
    "ErrorDetails" varchar,
    "Rcd_Added_On" timestamp NOT NULL,
    "Module" varchar,
    PRIMARY KEY ("Id")
);

CREATE TABLE "ErrorDetails" (
    "ErrorId" serial NOT NULL,
    "Module" varchar,
    "Invoice_Num" varchar,
    "ErrorDetails" varchar,
    "ErrorDate" timestamp NOT NULL,
    "Moduleid" integer,
    PRIMARY KEY ("ErrorId")
);

CREATE TABLE "InvoicePrefixes" (
    "InvoicePrefixId" serial NOT NULL,
    "InvoicePrefixName" varchar,
    PRIMARY KEY ("InvoicePrefixId")
);

CREATE TABLE "InvoiceSignedDocuments" (
    "Id" serial NOT NULL,
    t_comp integer NOT NULL,
    t_dcno varchar,
    t_dcdt timestamp NOT NULL,
    "FileName" varchar,
    PRIMARY KEY ("Id")
);

CREATE TABLE "MingleApiResponses" (
    "Id" serial NOT NULL,
    "Request" varchar,
    "Response" varchar,
    "Date" timestamp NOT NULL,
    PRIMARY KEY ("Id")
);

CREATE TABLE "ParameterConfigurations" (
    "SRID" serial NOT NULL,
    "ParameterID" varchar,
    "TableName" varchar,
    "ParameterName" varchar,
    "ParameterValue" varchar,
    "DetailNotes" varchar,
    "CreateDate" timestamp NOT NULL,
    PRIMARY KEY ("SRID")
);

CREATE TABLE "State_Code_Maintenance" (
    "State_Code" varchar NOT NULL,
    "State_Name" varchar,
    PRIMARY KEY ("State_Code")
);

CREATE TABLE "Suppliers" (
    "SUPPLIERID" serial NOT NULL,
    "Supplier_GSTIN" varchar,
    "Supplier_Legal_Name" varchar,
    "Supplier_trading_name" varchar,
    "Supplier_Address1" varchar,
    "Supplier_Address2" varchar,
    "Supplier_Place" varchar,
    "Supplier_State" varchar,
    "Supplier_Pincode" varchar,
    "Supplier_Phone" varchar,
    "Supplier_Email" varchar,
    "CreateDate" timestamp,
    "IsActive" boolean,
    "IsDefault" boolean,
    PRIMARY KEY ("SUPPLIERID")
);

CREATE TABLE "SellanexCustomerMasters" (
    "Id" serial NOT NULL,
    "CustGroup" varchar,
    "CustomerCode" varchar,
    "CustomerName" varchar,
    "IsDeleted" boolean NOT NULL DEFAULT false,
    PRIMARY KEY ("Id")
);

CREATE TABLE tcisli951110 (
    t_comp integer NOT NULL,
    t_dcno varchar NOT NULL,
    t_dcdt timestamp NOT NULL,
    t_hdri integer NOT NULL,
    t_rsta varchar,
    t_vrsn varchar,
    t_irnn varchar,
    t_tsch varchar,
    t_spco varchar,
    t_rchg varchar,
    t_egst varchar,
    t_igst varchar,
    t_dcty varchar,
    t_orno varchar,
    t_scty varchar,
    t_sste varchar,
    t_sadd varchar,
    t_slna varchar,
    t_sad2 varchar,
    t_sgst varchar,
    t_bgst varchar,
    t_byna varchar,
    t_bytn varchar,
    t_spin varchar,
    t_byps varchar,
    t_byad1 varchar,
    t_byad2 varchar,
    t_bylc varchar,
    t_bypn varchar,
    t_bysc varchar,
    t_byph varchar,
    t_byem varchar,
    t_bcst varchar,
    t_scst varchar,
    t_dina varchar,
    t_diad1 varchar,
    t_diad2 varchar,
    t_dilo varchar,
    t_dpin varchar,
    t_dstc varchar,
    t_gstn varchar,
    t_stln varchar,
    t_sttn varchar,
    t_shad1 varchar,
    t_shad2 varchar,
    t_sloc varchar,
    t_shpn varchar,
    t_shsc varchar,
    t_tavl double precision,
    t_tgst double precision,
    t_cgst double precision,
    t_tgsv double precision,
    t_cess double precision,
    t_tces double precision,
    t_dsdo double precision,
    t_ocdo double precision,
    t_roam double precision,
    t_tinv double precision,
    t_tnvf double precision,
    t_pnam varchar,
    t_pacd varchar,
    t_modp varchar,
    t_fbrn varchar,
    t_pytr varchar,
    t_pyin varchar,
    t_ctrs varchar,
    t_ddeb varchar,
    t_crdt integer,
    t_pamt double precision,
    t_pamd double precision,
    t_inrk varchar,
    t_ipsd timestamp,
    t_iped timestamp,
    t_prin varchar,
    t_pidt timestamp,
    t_oref varchar,
    t_radv varchar,
    t_radt varchar,
    t_tref varchar,
    t_crfn varchar,
    t_eref varchar,
    t_pref varchar,
    t_vrpo varchar,
    t_podt varchar,
    t_shno varchar,
    t_shdt timestamp,
    t_port varchar,
    t_clmr varchar,
    t_frcr varchar,
    t_cncd varchar,
    t_epdy double precision,
    t_trid varchar,
    t_trsm varchar,
    t_trmd integer,
    t_dist varchar,
    t_trdc varchar,
    t_trdt timestamp,
    t_vhno varchar,
    t_vhty integer,
    t_rcdo timestamp,
    t_acno varchar,
    t_acdt varchar,
    t_nici varchar,
    t_curi integer,
    t_nicg integer,
    t_ewno varchar,
    t_ewdt varchar,
    t_ewvl varchar,
    t_eror boolean DEFAULT false,
    t_ercd varchar,
    "t_Refcntd" integer,
    "t_Refcntu" integer,
    t_qrcode varchar,
    t_jsonres varchar,
    t_remk varchar,
    "IsEwayBillUpdated" boolean DEFAULT false,
    "PrintedCount" integer DEFAULT 0,
    "PrintedSignedInvoiceCount" integer DEFAULT 0,
    "PrintedEwayBillCount" integer DEFAULT 0,
    PRIMARY KEY (t_comp, t_dcno, t_dcdt)
);

CREATE TABLE tcisli952110 (
    t_comp integer NOT NULL,
    t_docn varchar NOT NULL,
    t_dodt timestamp NOT NULL,
    t_item integer NOT NULL,
    t_itcd varchar,
    t_itdc varchar,
    t_iser varchar,
    t_hncd varchar,
    t_brcd varchar,
    t_uqcc varchar,
    t_oref varchar,
    t_ocon varchar,
    t_btnm varchar,
    t_btex varchar,
    t_bwrdt varchar,
    t_anoi varchar,
    t_avoi varchar,
    t_qnty double precision,
    t_fqty double precision,
    t_untp double precision,
    t_ttam double precision,
    t_itmd double precision,
    t_ptvl double precision,
    t_aamt double precision,
    t_gstr double precision,
    t_cgrp double precision,
    t_sgrp double precision,
    t_igrp double precision,
    t_cgst double precision,
    t_sgst double precision,
    t_igst double precision,
    t_cess double precision,
    t_cesa double precision,
    t_cesmt double precision,
    t_sces double precision,
    t_ssat double precision,
    t_ssna double precision,
    t_ochg double precision,
    t_tval double precision,
    t_hrid integer,
    t_dlid integer,
    t_rsta varchar,
    t_rcda timestamp,
    PRIMARY KEY (t_comp, t_docn, t_dodt, t_item)
);

CREATE TABLE tcisli954110 (
    t_comp integer NOT NULL,
    t_docn varchar NOT NULL,
    PRIMARY KEY (t_comp, t_docn)
);

CREATE TABLE "UOMs" (
    "UnitCode" varchar NOT NULL,
    "UnitDesc" varchar,
    PRIMARY KEY ("UnitCode")
);

CREATE TABLE "Users" (
    "UserId" serial NOT NULL,
    "UserCode" varchar,
    "Email" varchar,
    PRIMARY KEY ("UserId")
);

CREATE TABLE "UserCompanies" (
    "Id" serial NOT NULL,
    "UserId" integer NOT NULL,
    "Company" integer NOT NULL REFERENCES "CompanyMasters" ("Company"),
    PRIMARY KEY ("Id")
);

CREATE TABLE "webpages_Membership" (
    "UserId" integer NOT NULL,
    PRIMARY KEY ("UserId")
);

CREATE TABLE "webpages_OAuthMembership" (
    "Provider" varchar NOT NULL,
    "ProviderUserId" varchar NOT NULL,
    "UserId" integer NOT NULL,
    PRIMARY KEY ("Provider", "ProviderUserId")
);

CREATE TABLE "webpages_Roles" (
    "RoleId" serial NOT NULL,
    "RoleName" varchar,
    PRIMARY KEY ("RoleId")
);

CREATE TABLE "webpages_UsersInRoles" (
    "UserId" integer NOT NULL,
    "RoleId" integer NOT NULL,
    PRIMARY KEY ("UserId", "RoleId")
);

CREATE TABLE "Port_Code" (
    "State_Code" varchar,
    "State_Name" varchar,
    "State_Pincode" integer,
    "Port_Code1" varchar NOT NULL,
    "Port_Name" varchar,
    "Remarks" varchar,
    "ERPPortCode" varchar,
    PRIMARY KEY ("Port_Code1")
);
