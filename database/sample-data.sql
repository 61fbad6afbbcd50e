-- Settings and master data the job runs on, matching the stand-ins' credentials in stubs/.
INSERT INTO "ParameterConfigurations" ("ParameterID", "TableName", "ParameterName", "ParameterValue", "CreateDate") VALUES
    ('GSTIN', 'Portal', 'GSTIN', '29AAACE1234F1Z5', now()),
    ('ClientId', 'Portal', 'ClientId', 'sandbox-client-id', now()),
    ('ClientSecret', 'Portal', 'ClientSecret', 'sandbox-client-secret', now()),
    ('UserName', 'Portal', 'UserName', 'sandbox-user', now()),
    ('Password', 'Portal', 'Password', 'sandbox-password', now()),
    ('BraneraInvoicePrefix', 'Portal', 'BraneraInvoicePrefix', 'BTB,WLX', now()),
    ('Version', 'Invoice', 'Version', '1.1', now()),
    ('TaxScheme', 'Invoice', 'TaxScheme', 'GST', now()),
    ('UQC', 'Invoice', 'UQC', 'Numbers', now()),
    ('EXPBuyerStateCode', 'Invoice', 'EXPBuyerStateCode', '96', now()),
    ('MingleClientId', 'Mingle', 'MingleClientId', 'TENANT_ID~mingle-client', now()),
    ('MingleClientSecret', 'Mingle', 'MingleClientSecret', 'mingle-secret', now()),
    ('MingleUsername', 'Mingle', 'MingleUsername', 'mingle-user', now()),
    ('MinglePassword', 'Mingle', 'MinglePassword', 'mingle-password', now());

INSERT INTO "Authentications" ("TokenExpiry", "GSTIN") VALUES ('2000-01-01', '29AAACE1234F1Z5');

INSERT INTO "Suppliers" ("Supplier_GSTIN", "Supplier_Legal_Name", "Supplier_trading_name", "Supplier_Address1",
    "Supplier_Address2", "Supplier_Place", "Supplier_State", "Supplier_Pincode", "Supplier_Phone", "Supplier_Email", "IsActive", "IsDefault")
VALUES ('29AAACE1234F1Z5', 'Supplier Engineering Ltd', 'Supplier Works', '4 Industrial Area', 'Peenya', 'Bengaluru',
    'Karnataka', '560058', '9845000000', 'billing@supplier.example', true, true);

INSERT INTO "State_Code_Maintenance" ("State_Code", "State_Name") VALUES
    ('27', 'Maharashtra'), ('29', 'Karnataka'), ('33', 'Tamil Nadu'), ('96', 'Other Country');

INSERT INTO "UOMs" ("UnitCode", "UnitDesc") VALUES ('NOS', 'Numbers'), ('KGS', 'Kilograms');

INSERT INTO "Port_Code" ("State_Code", "State_Name", "Port_Code1", "Port_Name", "ERPPortCode") VALUES
    ('27', 'Maharashtra', 'INNSA1', 'Nhava Sheva', 'NSA');

-- The web part's master data: companies, an administrator (role 1) of company 100, customer groups.
INSERT INTO "CompanyMasters" ("Company", "Description", "CreatedDate") VALUES
    (100, 'Supplier Engineering Ltd', now()), (200, 'Supplier Exports Ltd', now());
INSERT INTO "Users" ("UserCode", "Email") VALUES ('admin', 'admin@supplier.example');
INSERT INTO "webpages_Roles" ("RoleName") VALUES ('Admin');
INSERT INTO "webpages_UsersInRoles" ("UserId", "RoleId") VALUES (1, 1);
INSERT INTO "UserCompanies" ("UserId", "Company") VALUES (1, 100);
INSERT INTO "InvoicePrefixes" ("InvoicePrefixName") VALUES ('BTB'), ('WLX');
INSERT INTO "SellanexCustomerMasters" ("CustGroup", "CustomerCode", "CustomerName") VALUES
    ('Sellanex', 'C0001', 'Buyer Traders Pvt Ltd'), ('FIAT', 'C0002', 'Fiat India Automobiles');
