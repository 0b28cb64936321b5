-- The ERP's tables for the SQL Server stand-in (not the real database): only the columns the jobs read or write,
-- with SQL Server type names so that results come back typed as the code expects (bit, int, decimal/money, datetime).
-- A procedure is written as CREATE PROCEDURE Name @p1 type, ... AS <one SELECT using @p1 ...>; ending its line.

-- SafeLiberacaoSis
CREATE TABLE Empresa (
    Codigo int PRIMARY KEY,
    ContratoKey nvarchar(4000)
);

CREATE TABLE Empr_PagF (
    NossoNumero nvarchar(20),
    LinhaDigitavel nvarchar(60),
    DataVencimento datetime,
    Valor money
);

-- SafeCadEFDCEST, SafeCadEFDNCM, SafeProdutosGuiaFarm (filled by bulk insert from the services)
CREATE TABLE TbCad_EFD_CEST (
    CEST nvarchar(7),
    NCM nvarchar(8),
    Descricao nvarchar(4000)
);

CREATE TABLE TbCad_EFD_NCM (
    NCM nvarchar(8),
    Descricao nvarchar(4000)
);

CREATE TABLE ProdutosGuiaFarm (
    EAN nvarchar(14),
    Descricao nvarchar(4000),
    Laboratorio nvarchar(100),
    CodAnvisa nvarchar(20),
    PMC decimal(18,2)
);
