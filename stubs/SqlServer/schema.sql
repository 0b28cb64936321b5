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

-- SafeNF (GetJson, GetPDF, fConfigEmpresa): the company, the NF-e with its items, customer, payments and carrier
ALTER TABLE Empresa ADD CGC nvarchar(18);
ALTER TABLE Empresa ADD InscricaoEstadual nvarchar(20);
ALTER TABLE Empresa ADD InscricaoMunicipal nvarchar(20);
ALTER TABLE Empresa ADD Razao nvarchar(100);
ALTER TABLE Empresa ADD Fantasia nvarchar(100);
ALTER TABLE Empresa ADD Endereco nvarchar(100);
ALTER TABLE Empresa ADD Numero nvarchar(20);
ALTER TABLE Empresa ADD Bairro nvarchar(60);
ALTER TABLE Empresa ADD Cidade nvarchar(60);
ALTER TABLE Empresa ADD CEP nvarchar(9);
ALTER TABLE Empresa ADD Fone nvarchar(20);
ALTER TABLE Empresa ADD CertificadoSerialNumber nvarchar(40);
ALTER TABLE Empresa ADD CertificadoSenha nvarchar(60);
ALTER TABLE Empresa ADD CertificadoIsA3 bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD AmbienteNFe int;
ALTER TABLE Empresa ADD NFEServico nvarchar(60);
ALTER TABLE Empresa ADD NFeFuso nvarchar(6);
ALTER TABLE Empresa ADD NFeMSGPadraoSimples bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD VerificarCSTCFOP bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD PercAproveitamentoICMSST decimal(18,2);
ALTER TABLE Empresa ADD PercImpostosAprox decimal(18,2);
ALTER TABLE Empresa ADD NFeFatura bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD ImpOrdAlfa bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD NFeInformarNumeroNoCodigo bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD NFeResponsavelTecnico bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD NFeEPEC bit NOT NULL DEFAULT 0;
ALTER TABLE Empresa ADD NFeEPEC_DataEntrada datetime;
ALTER TABLE Empresa ADD NFeEPEC_HoraEntrada nvarchar(8);
ALTER TABLE Empresa ADD NFeEPEC_Motivo nvarchar(255);
ALTER TABLE Empresa ADD SerieSaidaNFCe nvarchar(3);

CREATE TABLE UFsIBGE (Codigo int PRIMARY KEY, Descricao nvarchar(2));
CREATE TABLE Cidade (Codigo int PRIMARY KEY, Descricao nvarchar(60), Estado nvarchar(2));
CREATE TABLE Contabilista (CNPJ nvarchar(18));
CREATE TABLE MensagensNF (Codigo int PRIMARY KEY, Mensagem nvarchar(4000));

CREATE TABLE NaturezaOper (
    Codigo int PRIMARY KEY,
    Descricao nvarchar(60),
    devolucao bit NOT NULL DEFAULT 0,
    Ajuste bit NOT NULL DEFAULT 0,
    NaoMostrarImpostoAprox bit NOT NULL DEFAULT 0,
    SituacaoCSTObrigatorio bit NOT NULL DEFAULT 0,
    ObsPadrao nvarchar(4000)
);

ALTER TABLE Clientes ADD Inscricao nvarchar(20);
ALTER TABLE Clientes ADD InscricaoProdutor nvarchar(20);
ALTER TABLE Clientes ADD SUFRAMA nvarchar(9);
ALTER TABLE Clientes ADD NaoContribuinteICMS bit NOT NULL DEFAULT 0;
ALTER TABLE Clientes ADD Distrito nvarchar(60);

CREATE TABLE Transportadora (
    Codigo int PRIMARY KEY,
    Descricao nvarchar(100),
    CgcCpf nvarchar(18),
    Inscricao nvarchar(20),
    Endereco nvarchar(100),
    Cidade nvarchar(60),
    UF nvarchar(2)
);

CREATE TABLE NotasFiscaisPropria (
    Cod int PRIMARY KEY,
    Modelo nvarchar(2), Serie int, NumeroNF int,
    Cliente int, EntradaSaida nvarchar(1), NaturezaOper int, NFeFinalidade nvarchar(1), RegimeTributario nvarchar(60),
    Emissao datetime, Saida datetime, PedidoCompra nvarchar(60), MSG int, OBS nvarchar(4000), ObsNFFinal nvarchar(4000),
    ICMSDesonerado money, DescontoP money, Seguro money, Frete money, OutrasDespesas money, TotalImpAprox money,
    FreteConta int, Transportador int, Placa nvarchar(8), UF nvarchar(2),
    Qtd decimal(18,0), Especie nvarchar(60), Marca nvarchar(60), Numero nvarchar(60), PesoLiquido decimal(18,3), PesoBruto decimal(18,3),
    NFeNumero nvarchar(44), NFeXML ntext, NFeXMLDestinatario ntext
);

CREATE TABLE NotasFiscaisPropriaReferenciadas (Modelo nvarchar(2), Serie int, NumeroNF int, ChaveRef nvarchar(44));

-- the payments of the NF-e (cTipo: the NF-e's tPag code)
CREATE TABLE NotasFiscaisPropriaCobranca (CodNF int, cTipo nvarchar(2), Valor money, Data datetime, cAut nvarchar(20));

CREATE TABLE NFItemsPropria (
    Cod int PRIMARY KEY,
    Modelo nvarchar(2), Serie int, NumeroNF int, ClienteItens int, nItem int,
    Produto int, Numero nvarchar(60), Descricao nvarchar(120), Unidade nvarchar(6), CFOP nvarchar(5), STributaria nvarchar(3),
    Qtd decimal(18,4), PrecoBruto decimal(18,10), ValorTotalLiquido money, [DescontoGeral$] money, FreteProd money, OutrasDespesasI money,
    BaseICMS money, ICMS decimal(18,2), ICMSVlr money, Reducao decimal(18,2), FCP decimal(18,2), FCPVlr money,
    MVA decimal(18,2), BaseMVA money, AliqMVA decimal(18,2), ICMSMVA money, ICMSDesonerado money, ICMSDesoneradoMotivo nvarchar(2),
    CSTPIS nvarchar(2), BasePIS money, PIS decimal(18,2), PISVlr money,
    CSTCOFINS nvarchar(2), BaseCOFINS money, COFINS decimal(18,2), COFINSVlr money,
    CSTIPI nvarchar(2), BaseIPI money, IPI decimal(18,2), IPIVlr money,
    CodLote int, PedidoCompra nvarchar(60), PedidoCompraItem int, ObsItem nvarchar(500), ImpAproxVlr money
);

ALTER TABLE Produtos ADD Numero1 nvarchar(60);
ALTER TABLE Produtos ADD EANNF nvarchar(14);
ALTER TABLE Produtos ADD UnidadeNF nvarchar(6);
ALTER TABLE Produtos ADD FatorUnNF decimal(18,4);
ALTER TABLE Produtos ADD DescricaoVenda nvarchar(120);
ALTER TABLE Produtos ADD DescricaoLivre bit NOT NULL DEFAULT 0;
ALTER TABLE Produtos ADD cBenef nvarchar(10);
ALTER TABLE Produtos ADD CodAnvisa nvarchar(20);
ALTER TABLE Produtos ADD cProdANP nvarchar(9);
ALTER TABLE Produtos ADD OrigemMercadoria int;
ALTER TABLE Produtos ADD SitTrib nvarchar(3);
ALTER TABLE Produtos ADD DebitoICMS decimal(18,2);
ALTER TABLE Produtos ADD CreditoICMS decimal(18,2);
ALTER TABLE Produtos ADD InformarObsTotalPisCofinsNFe bit NOT NULL DEFAULT 0;

CREATE TABLE ProdutosNCM (
    Codigo nvarchar(10) PRIMARY KEY,
    CEST nvarchar(9), FederalAliqNac decimal(18,2), FederalAliqImp decimal(18,2), EstadualAliq decimal(18,2), MunicipalAliq decimal(18,2)
);

CREATE TABLE LotesProdutos (Codigo int, Produto int, Lote nvarchar(25), dtFabricacao datetime, Vencimento datetime);

CREATE TABLE NFItemsImportacao (
    Codigo int PRIMARY KEY,
    nDI nvarchar(15), dDI datetime, xLocDesemb nvarchar(60), UFDesemb nvarchar(2), dDesemb datetime, tpViaTransp nvarchar(2),
    vAFRMM money, tpIntermedio nvarchar(1), CNPJ nvarchar(14), UFTerceiro nvarchar(2), cExportador nvarchar(60),
    vBC money, vDespAdu money, vII money, vIOF money
);

CREATE TABLE NFItemsImportacaoAdicoes (Codigo int, nAdicao nvarchar(3), nSeqAdic nvarchar(5), cFabricante nvarchar(60));

-- ICMS rates between states: the row of the origin state, a column per state
CREATE TABLE TabelaFCP (
    UF nvarchar(2) PRIMARY KEY, FCP decimal(18,2),
    AC decimal(18,2), AL decimal(18,2), AM decimal(18,2), AP decimal(18,2), BA decimal(18,2), CE decimal(18,2), DF decimal(18,2),
    ES decimal(18,2), GO decimal(18,2), MA decimal(18,2), MG decimal(18,2), MS decimal(18,2), MT decimal(18,2), PA decimal(18,2),
    PB decimal(18,2), PE decimal(18,2), PI decimal(18,2), PR decimal(18,2), RJ decimal(18,2), RN decimal(18,2), RO decimal(18,2),
    RR decimal(18,2), RS decimal(18,2), SC decimal(18,2), SE decimal(18,2), SP decimal(18,2), [TO] decimal(18,2)
);

CREATE TABLE TbCad_ProdutosANP (Codigo nvarchar(9) PRIMARY KEY, pBio bit NOT NULL DEFAULT 0);

CREATE PROCEDURE SpNFGetDest @Cod int AS SELECT C.Descricao, C.[CPF ou CGC] AS CPFCNPJ, C.Inscricao AS IE, C.InscricaoProdutor AS IEP, C.SUFRAMA, C.NaoContribuinteICMS, C.CEP, C.Endereco, C.Numero, C.Perimetro AS Complemento, C.Bairro, C.Distrito AS xDistrito, C.CidadeIBGE AS cCidade, C.Cidade, C.Estado AS UF, 1058 AS cPais, 'BRASIL' AS xPais, C.Fone FROM NotasFiscaisPropria N INNER JOIN Clientes C ON C.Codigo = N.Cliente WHERE N.Cod = @Cod;
CREATE PROCEDURE SpNFGetCobranca @Cod int AS SELECT cTipo, Valor, Data, cAut FROM NotasFiscaisPropriaCobranca WHERE CodNF = @Cod ORDER BY Data;
