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

-- SafeECommerce (the company's platform and access, orders and customers, products and photos) and SafeIMendes
-- (vwEmpresa, the tax classes and the tax columns of Produtos, the tax-rule service's history)
ALTER TABLE Empresa ADD eCommerce bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerce_Biz bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerce_Oruc bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerce_Woo bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerce_CommercePlus bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerce_Tray bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD eCommerceLogin nvarchar(100);
ALTER TABLE Empresa ADD eCommerceSenha nvarchar(100);
ALTER TABLE Empresa ADD eCommerceToken nvarchar(100);
ALTER TABLE Empresa ADD CNPJ nvarchar(14);
ALTER TABLE Empresa ADD CNAE nvarchar(7);
ALTER TABLE Empresa ADD UF nvarchar(2);
ALTER TABLE Empresa ADD RegimeTributario nvarchar(60);
ALTER TABLE Empresa ADD ModIMendesRegimeTrib nvarchar(10);
ALTER TABLE Empresa ADD ModIMendesAmb int;

CREATE VIEW vwEmpresa AS SELECT CNPJ, CNAE, UF, RegimeTributario, ModIMendesRegimeTrib, ModIMendesAmb FROM Empresa;

CREATE TABLE VendasECommerce (
    Codigo int PRIMARY KEY,
    Controle1 nvarchar(60),
    Controle2 nvarchar(60),
    Fase nvarchar(60),
    DataPedido datetime,
    DataPagamento datetime,
    DataSeparacao datetime,
    DataEnviado datetime,
    DataConcluido datetime,
    DataCancelado datetime,
    FreteTipo nvarchar(60),
    FreteValor money,
    FreteRastreio nvarchar(60),
    FretePrazo nvarchar(60),
    Obs nvarchar(4000),
    Descontos money,
    DescontosCupom money,
    Juros money,
    Total money,
    NFChave nvarchar(44),
    NFEmissao datetime,
    FormaPagamento nvarchar(60),
    FormaPagamentoParcelas int,
    Cliente int,
    MotivoCancelado nvarchar(4000),
    envCodigo_Pagamento nvarchar(60),
    envConferencia_Pagamento nvarchar(60),
    envObs_Pagamento nvarchar(4000),
    envNFeChave nvarchar(44),
    envNFEmissao datetime,
    envNFEXML nvarchar(4000),
    envFreteRastreio nvarchar(60)
);

CREATE TABLE VendasECommerceItens (
    Codigo int,
    Produto int,
    Referencia nvarchar(60),
    EAN nvarchar(14),
    Qtd decimal(18,3),
    SKU nvarchar(60),
    Valor money,
    DescontoBruto money,
    ValorLiquido money,
    EstoqueQtd decimal(18,3)
);

CREATE TABLE Clientes (
    Codigo int PRIMARY KEY,
    [CPF ou CGC] nvarchar(18),
    Descricao nvarchar(100),
    Email nvarchar(100),
    Celular nvarchar(20),
    Fone nvarchar(20),
    [Data Nascimento] datetime,
    CEP nvarchar(8),
    CidadeIBGE nvarchar(7),
    Endereco nvarchar(100),
    Numero nvarchar(20),
    Perimetro nvarchar(100),
    PontoReferencia nvarchar(100),
    Bairro nvarchar(60),
    Cidade nvarchar(60),
    Estado nvarchar(2)
);

CREATE TABLE Produtos (
    Codigo int PRIMARY KEY,
    Numero nvarchar(60),
    Descricao nvarchar(100),
    EAN nvarchar(14),
    EANNUM bigint,
    PrecoVendaECommerce money,
    QtdEstoque decimal(18,3),
    CodIMendes int,
    ClasseTributariaIMendes nvarchar(20),
    NCM nvarchar(8), CEST nvarchar(7),
    CSTPIS nvarchar(2), CSTPISE nvarchar(2), PIS decimal(18,2), PISE decimal(18,2),
    CSTCOFINS nvarchar(2), CSTCOFINSE nvarchar(2), COFINS decimal(18,2), COFINSE decimal(18,2), CodReceitaPISCOFINS int,
    CSTIPI nvarchar(2), CSTIPIE nvarchar(2), IPISaidaEnquadramento nvarchar(3), IPIE decimal(18,2),
    CFOP nvarchar(4), CFOPE nvarchar(4), CodAliquota nvarchar(2), AliquotaICMS decimal(18,2), CSOSN nvarchar(3),
    ReducaoICMSNF decimal(18,2), IVA decimal(18,2), AliqIVA decimal(18,2),
    CFOP_OutrasUF nvarchar(4), CSTICMSOutrasUF nvarchar(2), ICMSOutrasUF decimal(18,2), CSOSN_OutrasUF nvarchar(3),
    ReducaoICMSNFOutrasUF decimal(18,2), IVAOutrasUF decimal(18,2), AliqIVAOutrasUF decimal(18,2)
);

CREATE TABLE ProdutosFoto (
    Produto int,
    Arq varbinary(8000)
);

-- the products offered on the platform; BD is the prefix of the database that holds the photos ('' = this one)
CREATE VIEW vwProdutosECommerce AS SELECT Codigo, Numero AS Referencia, Descricao, PrecoVendaECommerce, '' AS BD, EAN, QtdEstoque FROM Produtos WHERE PrecoVendaECommerce > 0;

CREATE TABLE ProdutosECommerce (
    Codigo nvarchar(60) PRIMARY KEY,
    Descricao nvarchar(100),
    EAN nvarchar(14),
    Estoque decimal(18,3),
    PrecoCusto money,
    PrecoVenda money,
    Referencia nvarchar(60),
    Produto int
);

CREATE TABLE EmpresasInter (
    Codigo int,
    BD nvarchar(60)
);

CREATE TABLE ClasseTributariaIMendes (
    Codigo nvarchar(20) PRIMARY KEY,
    EX nvarchar(3),
    NCM nvarchar(8), CEST nvarchar(7),
    CSTPIS nvarchar(2), CSTPISE nvarchar(2), PIS decimal(18,2), PISE decimal(18,2),
    CSTCOFINS nvarchar(2), CSTCOFINSE nvarchar(2), COFINS decimal(18,2), COFINSE decimal(18,2), CodReceitaPISCOFINS int,
    CSTIPI nvarchar(2), CSTIPIE nvarchar(2), IPISaidaEnquadramento nvarchar(3), IPIE decimal(18,2),
    CFOP nvarchar(4), CFOPE nvarchar(4), CodAliquota nvarchar(2), AliquotaICMS decimal(18,2), CSOSN nvarchar(3),
    ReducaoICMSNF decimal(18,2), IVA decimal(18,2), AliqIVA decimal(18,2),
    CFOP_OutrasUF nvarchar(4), CSTICMSOutrasUF nvarchar(2), ICMSOutrasUF decimal(18,2), CSOSN_OutrasUF nvarchar(3),
    ReducaoICMSNFOutrasUF decimal(18,2), IVAOutrasUF decimal(18,2), AliqIVAOutrasUF decimal(18,2)
);

CREATE TABLE IMendesHistoricoAcessoResumo (
    Codigo int,
    dataPrimeiroConsumo datetime,
    dataUltimoConsumo datetime,
    produtosPendentes_DataInicio datetime,
    produtosPendentes_Devolvidos int,
    produtosPendentes_EAN int,
    produtosPendentes_Interno int
);

CREATE TABLE IMendesHistoricoAcessoDetalhes (
    Codigo int,
    Data datetime,
    enviados int,
    metodo nvarchar(60),
    msg nvarchar(4000),
    requisicoes int,
    retornados int
);

CREATE TABLE IMendesHistoricoProdDevolvidos (
    Codigo int,
    CodigoRet nvarchar(60),
    Descricao nvarchar(100),
    dtDevolucao datetime,
    dtInclusao datetime,
    ID nvarchar(20),
    motivoDevolucao nvarchar(4000)
);

CREATE TABLE IMendesHistoricoProdAlterados (
    Codigo nvarchar(60),
    dtUltCons datetime,
    dtRev datetime
);

CREATE TABLE IMendesHistoricoProdDescricao (
    ID nvarchar(20),
    Descricao nvarchar(100),
    EAN nvarchar(14)
);
